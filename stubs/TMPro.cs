// Stand-in for TextMeshPro (TMPro), which no registry serves: a text widget that holds its text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
