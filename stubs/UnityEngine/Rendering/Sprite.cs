// Engine stand-in for UnityEngine.Sprite: a rectangle of a texture with a pivot (100 pixels per unit);
// its bounds are in local units. A blank placeholder sprite (an asset not shipped) shows a 100x100 blank texture.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        const float PixelsPerUnit = 100f;

        Texture2D spriteTexture;
        Rect spriteRect;
        Vector2 pivotPixels;

        // A blank placeholder named after the asset.
        internal Sprite()
        {
            spriteTexture = new Texture2D();
            spriteRect = new Rect(0f, 0f, spriteTexture.width, spriteTexture.height);
            pivotPixels = new Vector2(spriteRect.width * 0.5f, spriteRect.height * 0.5f);
        }

        public override string name
        {
            get { return base.name; }
            set { base.name = value; if (spriteTexture != null && spriteTexture.name.Length == 0) spriteTexture.name = value; }
        }

        /// <summary>A sprite showing rect of texture; pivot is normalized (0..1 of the rect).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) throw new System.ArgumentNullException("texture");
            if (rect.x < 0f || rect.y < 0f || rect.xMax > texture.width + 0.001f || rect.yMax > texture.height + 0.001f)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a "
                               + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                spriteTexture = texture,
                spriteRect = rect,
                pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
        }

        public Texture2D texture { get { return spriteTexture; } }
        public Rect rect { get { return spriteRect; } }
        public Rect textureRect { get { return spriteRect; } }

        /// <summary>The sprite's box in local units, around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(spriteRect.width / PixelsPerUnit, spriteRect.height / PixelsPerUnit, 0f);
                var center = new Vector3((spriteRect.width * 0.5f - pivotPixels.x) / PixelsPerUnit, (spriteRect.height * 0.5f - pivotPixels.y) / PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
