namespace TelraRio.Character.Input
{
    public static class Controls
    {
        public static float GetAxis(string axisName)
        {
            return UnityEngine.Input.GetAxis(axisName);
        }
    }
}
