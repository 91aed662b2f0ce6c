// Stand-in for PathCreation.PathCreator (Sebastian Lague's Path Creator): a component holding a
// path. Instead of the editor-drawn Bezier path, the host fills `points`, the path's corners in
// this object's local space; `path` follows them as a polyline that moves, turns and scales with
// this transform (see VertexPath).
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public class PathCreator : MonoBehaviour
    {
        public List<Vector3> points = new List<Vector3>();

        public VertexPath path
        {
            get { return new VertexPath(points, transform); }
        }
    }
}
