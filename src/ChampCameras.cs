/*
 * Hands out a fixed set of render cameras to ChampSprite objects and swaps each camera's champion
 * Animator to match a requested skin. Awake fills a per-size pool from the inspector lists and
 * switches every camera off. A claim turns one camera on, and a release or the claimant's
 * destruction turns it off again. Claims live in claimedPools, which also decides when an old
 * skin's asset bundle may be unloaded through AssetManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChampCameras : MonoBehaviour {
    public enum Size {
        Small,
        Normal
    }

    public List<ChampRendererInfo> smallAnimators;
    public List<ChampRendererInfo> normalAnimators;

    Dictionary<Size, List<ChampRendererInfo>> animatorPool = new Dictionary<Size, List<ChampRendererInfo>>();

    public static ChampCameras Instance {
        get;
        private set;
    }
    /// <summary>
    /// Only the first instance becomes the singleton; later ones destroy just this component and
    /// leave their GameObject in place.
    /// </summary>
    void Awake() {
        if(Instance == null) {
            Instance = this;

            animatorPool.Clear();
            animatorPool[Size.Small] = new List<ChampRendererInfo>();
            animatorPool[Size.Normal] = new List<ChampRendererInfo>();

            foreach(ChampRendererInfo info in smallAnimators) {
                info.camera.SetActive(false);
                animatorPool[Size.Small].Add(info);
            }

            foreach(ChampRendererInfo info in normalAnimators) {
                info.camera.SetActive(false);
                animatorPool[Size.Normal].Add(info);
            }
        }
        else {
            Destroy(this);
        }
    }

    Dictionary<ChampSprite, ChampRendererInfo> claimedPools = new Dictionary<ChampSprite, ChampRendererInfo>();
    public ChampRendererInfo ClaimChampRenderer(ChampSprite champSprite, Skin skin) {
        // A destroyed ChampSprite compares equal to null under Unity's overloaded equality, so its
        // claimed camera is switched off and freed here before any search.
        List<ChampSprite> keysToRemove = new List<ChampSprite>();
        foreach(KeyValuePair<ChampSprite, ChampRendererInfo> kvp in claimedPools) {
            if(kvp.Key == null || kvp.Key.gameObject == null) {
                keysToRemove.Add(kvp.Key);
            }
        }

        foreach(ChampSprite removeKey in keysToRemove) {
            claimedPools[removeKey].camera.SetActive(false);
            claimedPools.Remove(removeKey);
        }

        if(!claimedPools.ContainsKey(champSprite)) {
            ChampRendererInfo availInfo = null;
            Size size = champSprite.desiredSize;
            // Searches the desired size first, then each smaller one; e.g. a Normal request with
            // every Normal camera claimed falls back to a free Small one, and null is returned if
            // none is free.
            while(availInfo == null) {
                if(!animatorPool.ContainsKey(size)) break;
                foreach(ChampRendererInfo info in animatorPool[size]) {
                    if(!claimedPools.ContainsValue(info)) {
                        availInfo = info;
                        break;
                    }
                }

                if(size > Size.Small) {
                    size -= 1;
                }
                else {
                    break;
                }
            }

            if(availInfo == null) {
                return null;
            }

            claimedPools[champSprite] = availInfo;
            availInfo.camera.SetActive(true);
        }
        
        ChampRendererInfo renderInfo = claimedPools[champSprite];
        Animator animatorPrefab = AssetManager.GetAnimatorForSkin(skin);
        if(animatorPrefab == null) {
            //This means the skin has a shitty asset bundle/prefab
            skin.FailedToLoadAnimator();
            ReleaseChampRenderer(champSprite);
            return null;
        }
        // SetParent with false keeps the prefab's local transform under the old Animator's parent;
        // the old instance is then destroyed.
        Animator newAnimator = GameObject.Instantiate(animatorPrefab) as Animator;
        Animator oldAnimator = renderInfo.Animator;
        Skin oldSkin = renderInfo.skin;
        newAnimator.transform.SetParent(oldAnimator.transform.parent, false);
        Destroy(oldAnimator.gameObject);
        renderInfo.Animator = newAnimator;
        renderInfo.skin = skin;

        // The unload check runs only after the swap, so this renderer's own new skin counts as a
        // user if it shares the old bundle.
        if(oldSkin != null && !string.IsNullOrEmpty(oldSkin.SkinAssetBundle)) {
            TryUnloadUnusedAssetsForSkin(oldSkin);
        }

        return renderInfo;
    }

    /// <summary>
    /// Any claimed renderer whose skin names the same bundle keeps that bundle loaded.
    /// </summary>
    private void TryUnloadUnusedAssetsForSkin(Skin removedSkin) {
        bool isInUse = false;
        foreach(KeyValuePair<ChampSprite, ChampRendererInfo> kvp in claimedPools) {
            if(kvp.Value.skin.SkinAssetBundle == removedSkin.SkinAssetBundle) {
                isInUse = true;
                break;
            }
        }

        //We want to make sure no one is still using this
        if(!isInUse) {
            AssetManager.Instance.UnloadAssetBundle(removedSkin.SkinAssetBundle);
        }
    }

    public void ReleaseChampRenderer(ChampSprite champSprite) {
        if(claimedPools.ContainsKey(champSprite)) {
            claimedPools[champSprite].camera.SetActive(false);
            claimedPools.Remove(champSprite);
        }
    }
}

[System.Serializable]
public class ChampRendererInfo {
    public Skin skin;
    public Animator Animator;
    public Material renderMaterial;
    public GameObject camera;
}
