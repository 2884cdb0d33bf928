// Stand-in for Vectrosity: a line is a GameObject under one shared canvas holding its points, colour and width (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity {
    public enum LineType { Continuous }
    public enum Joins { Fill }

    public class VectorLine {
        static Canvas lineCanvas;
        public static Canvas canvas {
            get {
                if (lineCanvas == null) lineCanvas = new GameObject("VectorCanvas", typeof(RectTransform)).AddComponent<Canvas>();
                return lineCanvas;
            }
        }

        public List<Vector2> points2;
        public List<Vector3> points3;
        public Color color = Color.white;
        public Texture texture;
        public float lineWidth;
        public float textureScale;
        public RectTransform rectTransform { get; }
        public bool active {
            get { return rectTransform.gameObject.activeSelf; }
            set { rectTransform.gameObject.SetActive(value); }
        }

        public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins) : this(name, texture, width) {
            points2 = points;
        }

        public VectorLine(string name, List<Vector3> points, Texture texture, float width) : this(name, texture, width) {
            points3 = points;
        }

        VectorLine(string name, Texture texture, float width) {
            this.texture = texture;
            lineWidth = width;
            rectTransform = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rectTransform.SetParent(canvas.transform, false);
        }

        public void Draw() { }
        public void Draw3D() { }
    }
}
