/*
 * Wraps one asset bundle file and loads GameObjects from it, either at once or through coroutines.
 * Because this class is not a MonoBehaviour, those coroutines are hosted on AssetManager.Instance.
 * The bundle is opened lazily from its file path and reopened on demand after UnloadAssets drops
 * it. Two dictionaries keyed by asset name hold each running coroutine and the callbacks waiting
 * on it. Concurrent requests for one asset therefore share one load, and every waiter gets the
 * same result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleContainer {
    AssetBundle bundle;
    string bundleFilePath;

    public AssetBundleContainer(string name, AssetBundle _bundle, string filepath) {
        bundleName = name;
        bundle = _bundle;
        bundleFilePath = filepath;
    }

    public string bundleName {
        get;
        private set;
    }

    /// <summary>
    /// These two dictionaries gain and lose the same keys together; code indexes one after checking
    /// only the other.
    /// </summary>
    private Dictionary<string, IEnumerator> runningAsyncLoads = new Dictionary<string, IEnumerator>();
    private Dictionary<string, List<Action<GameObject>>> asyncLoadRequests = new Dictionary<string, List<Action<GameObject>>>();

    public bool IsLoadingAsset {
        get {
            return runningAsyncLoads.Count > 0;
        }
    }

    public bool HasAsset(string assetName) {
        EnsureBundleLoaded();

        return bundle.Contains(assetName);
    }

    /// <summary>
    /// If an async load of the same asset is pending, its coroutine is stopped and its waiters get
    /// this synchronous result instead, so nothing is delivered twice.
    /// </summary>
    public GameObject LoadAsset(string assetName) {
        EnsureBundleLoaded();
        GameObject loadedObject = bundle.LoadAsset<GameObject>(assetName);
        if(runningAsyncLoads.ContainsKey(assetName)) {
            AssetManager.Instance.StopCoroutine(runningAsyncLoads[assetName]);
            foreach(Action<GameObject> act in asyncLoadRequests[assetName]) {
                act(loadedObject);
            }
            runningAsyncLoads.Remove(assetName);
            asyncLoadRequests.Remove(assetName);
        }

        return loadedObject;
    }

    public void LoadAsync(string assetName, Action<GameObject> loadCallback) {
        if(runningAsyncLoads.ContainsKey(assetName)) {
            asyncLoadRequests[assetName].Add(loadCallback);
            return;
        }

        runningAsyncLoads.Add(assetName, LoadAsyncInternal(assetName));
        asyncLoadRequests.Add(assetName, new List<Action<GameObject>>() { loadCallback });
        AssetManager.Instance.StartCoroutine(runningAsyncLoads[assetName]);
    }

    private IEnumerator LoadAsyncInternal(string assetName) {
        EnsureBundleLoaded();
        AssetBundleRequest request = bundle.LoadAssetAsync<GameObject>(assetName);
        yield return request;
        // The entry may already be gone because LoadAsset or UnloadAssets served or cancelled this
        // request while it waited; in that case the callbacks were already called.
        if(runningAsyncLoads.ContainsKey(assetName)) {
            GameObject loadedObject = request.asset as GameObject;
            foreach(Action<GameObject> act in asyncLoadRequests[assetName]) {
                act(loadedObject);
            }

            asyncLoadRequests.Remove(assetName);
            runningAsyncLoads.Remove(assetName);
        }
    }

    /// <summary>
    /// Pending waiters are called with null before Unload(true), which also destroys objects
    /// already loaded from the bundle.
    /// </summary>
    public void UnloadAssets() {
        if(bundle == null) {
            return;
        }

        foreach(KeyValuePair<string, IEnumerator> pair in runningAsyncLoads) {
            AssetManager.Instance.StopCoroutine(pair.Value);
        }

        foreach(KeyValuePair<string, List<Action<GameObject>>> pair in asyncLoadRequests) {
            foreach(Action<GameObject> act in pair.Value) {
                act(null);
            }
        }

        runningAsyncLoads.Clear();
        asyncLoadRequests.Clear();

        bundle.Unload(true);
        bundle = null;
    }

    public void EnsureBundleLoaded() {
        if(bundle == null) {
            bundle = AssetBundle.LoadFromFile(bundleFilePath);
        }
    }
}
