// Stand-in for Unity's Sprite and TextAsset (UnityEngine); written for this project, not Unity's code.
using System.Text;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }

        /// <summary>A blank sprite standing for missing art, named after it.</summary>
        internal static Sprite Blank(string name)
        {
            return Create(Texture2D.Blank(name), new Rect(0, 0, 2, 2), Vector2.zero);
        }
    }

    public sealed class TextAsset : Object
    {
        internal TextAsset(byte[] data)
        {
            bytes = data;
        }

        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }
}
