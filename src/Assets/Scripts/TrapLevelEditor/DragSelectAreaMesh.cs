// The level editor's drag-fill preview: a flat rectangle on the ground over the cells a drag covers.
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class DragSelectAreaMesh : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void DrawArea(Vector3 min, Vector3 max)
        {
            Bounds area = new Bounds((min + max) * 0.5f, max - min);
            transform.position = area.center;
            transform.localScale = new Vector3(area.size.x, 1f, area.size.z);
        }
    }
}
