// Stand-in for TextMeshPro's text component: holds the text that the example's screen shows.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text;
    }
}
