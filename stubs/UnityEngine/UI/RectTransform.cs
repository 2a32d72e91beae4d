// Stand-in for UnityEngine.RectTransform: a Transform holding a UI element's size.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        [SerializeField]
        private Vector2 m_SizeDelta;

        // Centred on the pivot, as with Unity's default pivot (0.5, 0.5).
        public Rect rect
        {
            get { return new Rect(-m_SizeDelta.x / 2, -m_SizeDelta.y / 2, m_SizeDelta.x, m_SizeDelta.y); }
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            if (edge == Edge.Left || edge == Edge.Right)
            {
                m_SizeDelta.x = size;
            }
            else
            {
                m_SizeDelta.y = size;
            }
        }
    }
}
