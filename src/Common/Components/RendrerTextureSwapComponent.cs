/*
 * On Awake, picks the mesh renderer's main texture from the source array by the player's current
 * level, counting levels from 1. When the level index is past the end of the array, it wraps with
 * modulo. Before that, it swaps element 0 with an element chosen by how many times the index
 * wrapped.
 */
using UnityEngine;

namespace Common.Components
{
    public sealed class RendrerTextureSwapComponent : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer meshRenderer;

        [SerializeField]
        private Texture[] source;

        private void Awake()
        {
            if (Container.ContainerManager.Contains<Zombies.Application.ApplicationManager>())
            {
                var appManager = Container.ContainerManager.Get<Zombies.Application.ApplicationManager>();

                int level = (int)appManager.RemotePlayerAccount.CurrentLevel - 1;

                if (level >= source.Length)
                {
                    // With 4 textures and level 11, index 10 gives firstIndex 2 and level 2. So
                    // source[0] and source[2] swap, and the texture used is the one moved from
                    // source[0].
                    int firstIndex = level / source.Length;
                    level %= source.Length;

                    if (firstIndex >= source.Length)
                        firstIndex %= source.Length;

                    var backup = source[0];
                    source[0] = source[firstIndex];
                    source[firstIndex] = backup;
                    meshRenderer.material.mainTexture = source[level];
                }
                else
                    meshRenderer.material.mainTexture = source[level];
            }
        }
    }
}
