// Stand-in for Unity's UnityEngine.Renderer: a plain holder of its materials (nothing is rendered). As in Unity,
// reading material or materials gives this renderer its own copies first.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = { new Material() };
        [NonSerialized] bool ownMaterials;

        /// <summary>
        /// Setting material copies every slot first; Unity's setter copies none.
        /// </summary>
        public Material material { get { return materials[0]; } set { materials[0] = value; } }

        public Material[] materials
        {
            get
            {
                if (!ownMaterials)
                {
                    m_Materials = Array.ConvertAll(m_Materials, m => Object.Instantiate(m));
                    ownMaterials = true;
                }
                return m_Materials;
            }
            set { m_Materials = value; ownMaterials = true; }
        }
    }
}
