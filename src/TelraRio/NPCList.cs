namespace TelraRio
{
    public enum NPCList
    {
        None
    }
}
