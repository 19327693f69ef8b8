// Stand-in for the Unity engine's camera, textures and UI (UnityEngine, UnityEngine.UI, TMPro).
// Nothing is drawn: these hold what the plug-in sets, and the host prints it.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        // Perspective projection onto screen pixels, origin bottom-left; z is the depth along the
        // view, negative behind the camera (where x and y come out mirrored through the centre).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(Screen.width * 0.5f + view.x * focal / view.z,
                               Screen.height * 0.5f + view.y * focal / view.z, view.z);
        }
    }

    public enum TextureFormat
    {
        RGBA32,
    }

    public enum TextureWrapMode
    {
        Clamp,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
    }

    public class Texture2D : Object
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public int width { get; }
        public int height { get; }
        public TextureFormat format { get; }
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixels32(Color32[] colors) => _pixels = colors;

        // Would upload the pixels to the graphics card; there is none.
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object
    {
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f);
        public bool preserveAspect { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
    }

    public enum TextOverflowModes
    {
        Overflow,
    }

    public class TMP_FontAsset : Object
    {
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = new Color(1f, 1f, 1f);
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool raycastTarget { get; set; } = true;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }
}
