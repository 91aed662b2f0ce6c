// Stand-in for UnityEngine.Renderer, MeshRenderer and Material (Unity engine): nothing is drawn;
// the material assigned reads back.
namespace UnityEngine
{
    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }
}
