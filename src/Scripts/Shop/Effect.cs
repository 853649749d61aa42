/*
 * Base class for shop effects. Each subclass supplies a type code, serializes itself starting from
 * getBaseJson, and displays itself through Apply. Compute runs ComputeInternal once as a coroutine
 * on BoardMechanic and caches the result behind hasComputed. Callers that arrive while it is
 * running only queue their callbacks.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Effect {
    public abstract string GetTypeCode();
    public abstract JSONObject AsJSONObject { get; }
    public JSONObject getBaseJson() {
        JSONObject obj = new JSONObject();
        obj["Type"] = GetTypeCode();
        return obj;
    }
    
    protected List<System.Action> computeCallbacks = new List<System.Action>();
    protected IEnumerator runningCompute;
    
    protected bool hasComputed = false;
    public bool HasComputed { get { return hasComputed; } }

    public void Compute(System.Action callback = null) {
        if (callback != null) {
            computeCallbacks.Add(callback);
        }
        
        // Once the result exists, this flushes every queued callback at once, including the one
        // just added.
        if (hasComputed) {
            OnComputeComplete();
            return;
        }

        if (runningCompute == null) {
            runningCompute = ComputeInternal();
            BoardMechanic.Instance.StartCoroutine(runningCompute);
        }
    }
    
    public void Recompute(System.Action callback = null) {
        hasComputed = false;
        if (runningCompute != null) {
            BoardMechanic.Instance.StopCoroutine(runningCompute);
            runningCompute = null;
        }
        Compute(callback);
    }

    /// <summary>
    /// Overrides must call OnComputeComplete when they finish; otherwise hasComputed stays false
    /// and queued callbacks never run.
    /// </summary>
    protected virtual IEnumerator ComputeInternal() {
        OnComputeComplete();
        yield break;
    }

    protected void OnComputeComplete() {
        hasComputed = true;
        foreach (var callback in computeCallbacks) {
            callback();
        }
        computeCallbacks.Clear();
        runningCompute = null;
    }

    public abstract IEnumerator Apply();
}
