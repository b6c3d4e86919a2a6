// Stand-in for EPO Outline (EPOOutline): the Outlinable component and its outline colour settings.
using UnityEngine;

namespace EPOOutline
{
    public class OutlineProperties
    {
        public Color Color = Color.yellow;
    }

    public class Outlinable : MonoBehaviour
    {
        [SerializeField]
        private OutlineProperties outlineParameters = new OutlineProperties();

        public OutlineProperties OutlineParameters
        {
            get { return outlineParameters; }
        }
    }
}
