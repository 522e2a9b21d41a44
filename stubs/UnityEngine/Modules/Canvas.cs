// Stand-in for UnityEngine.Canvas, CanvasGroup and SortingLayer: held values, nothing is drawn. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public struct SortingLayer
    {
        private static readonly List<string> Names = new List<string> { "Default", "Foreground" };

        public static int NameToID(string name)
        {
            int id = Names.IndexOf(name);
            if (id < 0)
            {
                id = Names.Count;
                Names.Add(name);
            }
            return id;
        }

        public static string IDToName(int id) => id >= 0 && id < Names.Count ? Names[id] : null;
    }
}
