/*
 * Tags a GameObject with an ExplodableEnemyElements value chosen in the inspector and exposes it
 * read-only.
 */
using UnityEngine;

namespace Solrovik
{
    public sealed class ExplodableEnemyElement : MonoBehaviour
    {
        [SerializeField]
        private ExplodableEnemyElements   _explodableElement;
        public ExplodableEnemyElements    ExplodableElement => _explodableElement;
    }
}
