// Stand-in for Unity's renderers, meshes, materials, sprites and gizmos: they only hold values; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader = new Shader { name = "Standard" };
        public Color color = Color.white;
        private readonly System.Collections.Generic.Dictionary<string, Color> colors = new System.Collections.Generic.Dictionary<string, Color>();

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }
    }

    public class Renderer : Component
    {
        public Material[] materials = { new Material() };

        public Material material
        {
            // Returns the shared first element itself, unlike Unity, whose material getter first
            // copies it so that changes touch only this renderer.
            get { return materials[0]; }
            set { materials[0] = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public float startWidth;
        public float endWidth;
        private readonly Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
