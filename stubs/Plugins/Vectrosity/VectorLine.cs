// Stand-in for Vectrosity's VectorLine: a line with its own object in the scene that holds its points,
// colour, material, layer and visibility; Draw3D takes the current points as the drawn line; nothing is
// drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous }

    public enum Joins { Weld }

    public class VectorLine
    {
        GameObject _go;
        bool _active = true;
        List<Vector3> _drawnPoints = new List<Vector3>();

        public List<Vector3> points3;
        public Color color = Color.white;
        public Material material;

        /// <summary>
        /// Width, line type and joins shape the drawn mesh, which is not built.
        /// </summary>
        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
        {
            _go = new GameObject(name);
            points3 = points;
        }

        public bool active
        {
            get { return _active; }
            set
            {
                _active = value;
                if (_go != null)
                {
                    _go.SetActive(value);
                }
            }
        }

        public int layer
        {
            get { return _go.layer; }
            set { _go.layer = value; }
        }

        /// <summary>
        /// Draws the line through points3 as they are now; an inactive line is not drawn.
        /// </summary>
        public void Draw3D()
        {
            if (_active)
            {
                _drawnPoints = new List<Vector3>(points3);
            }
        }

        /// <summary>
        /// Removes the line's object from the scene and clears the reference.
        /// </summary>
        public static void Destroy(ref VectorLine line)
        {
            if (line != null)
            {
                Object.Destroy(line._go);
                line._go = null;
                line._drawnPoints.Clear();
            }
            line = null;
        }
    }
}
