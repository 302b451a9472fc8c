// Stand-in for uGui-Effect-Tool's UiEffect.GradientColor, written for this .NET build.
// Keeps the two gradient colours the game sets; no mesh is modified.
using UnityEngine;
using UnityEngine.UI;

namespace UiEffect
{
    public class GradientColor : BaseMeshEffect
    {
        public Color colorTop = Color.white;
        public Color colorBottom = Color.black;
    }
}
