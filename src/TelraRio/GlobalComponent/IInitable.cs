namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// A pooled component: PoolManager calls Init when it hands the object out and DeInit when
    /// the object comes back.
    /// </summary>
    public interface IInitable
    {
        void Init();
        void DeInit();
    }
}
