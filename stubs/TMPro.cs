// Stand-in for the Unity engine API (TextMesh Pro texts and input field), written from the game's callers,
// not from Unity's source. Nothing is drawn; the components only hold their text.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}
