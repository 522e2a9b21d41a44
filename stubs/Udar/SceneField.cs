// Stand-in for Udar's SceneField (Udar.SceneManager): a plain stand-in, not the vendor's code.
// A serialized reference to a scene of the build, by its build index.
using System;
using UnityEngine;

namespace Udar.SceneManager
{
    [Serializable]
    public class SceneField
    {
        [SerializeField] private int _buildIndex;

        public int BuildIndex => _buildIndex;
    }
}
