/*
 * Plays a build-up effect on a machine's visuals. It swaps every renderer under the parent's
 * "Visual" child for a copy of an effect material, then a coroutine moves a shared progress value
 * from 0 to 1 over duration seconds. When progress reaches 1 it puts the saved materials back and
 * destroys the copies. With autoStart set, Start triggers the effect itself, and isConstructing
 * and isFinished show its state to other code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConstructEffect : MonoBehaviour
{
    [SerializeField]
    private Material constructEffectMaterial;

    [SerializeField]
    private float duration = 1f;
    
    [SerializeField]
    private bool autoStart = true;

    [SerializeField]
    private Vector3 startingDistance = Vector3.one;

    [SerializeField]
    private Color ConstructionColor = Color.gray;

    [SerializeField]
    private Color HeadColor = Color.blue;

    [SerializeField]
    private float HeadTickness = 0.05f;

    public bool isConstructing = false;
    public bool isFinished = false;
    public float progress = 0f;
    Material copyMaterial;

    private Dictionary<GameObject, Material> originalMaterials = new Dictionary<GameObject, Material>();
    private List<Material> newMaterials = new List<Material>();

    private void Start()
    {
        if (autoStart)
        {
            StartConstructEffect();
        }
    }

    public void StartConstructEffect()
    {
        if (constructEffectMaterial == null)
        {
            return;
        }

        // This refers to the same material as constructEffectMaterial; the values set below are
        // carried into each per-renderer copy made from it.
        copyMaterial = constructEffectMaterial;
        copyMaterial.SetFloat("_Progreess", 0f);
        copyMaterial.SetVector("_Distance", startingDistance);
        copyMaterial.SetColor("_ConstructionColor", ConstructionColor);
        copyMaterial.SetColor("_HeadColor", HeadColor);
        copyMaterial.SetFloat("_HeadTickness", HeadTickness);
        // The parent needs a child named "Visual", or this throws; GetChildren collects every
        // descendant at any depth.
        GameObject visuals = transform.parent.Find("Visual").gameObject;
        List<GameObject> children = GetChildren(visuals);

        foreach (GameObject child in children)
        {
            // Already-swapped objects are skipped, so a repeat call never saves the effect
            // material as an original.
            if (originalMaterials.ContainsKey(child))
            {
                continue;
            }
            if (child.TryGetComponent<Renderer>(out Renderer ren))
            {
                // Keeps a separate copy of the renderer's material so it can be put back when the
                // effect ends.
                Material oldM = new Material(ren.material);
                originalMaterials.Add(child, oldM);
                Material newM = new Material(copyMaterial);
                // Passes the shader the colour to blend toward; materials without _Color fall back
                // to ConstructionColor.
                Color orC = oldM.HasColor("_Color") ? oldM.color : ConstructionColor;
                newM.SetColor("_OriginalColor", orC);
                ren.material = newM;
                newMaterials.Add(newM);
            }
        }

        isConstructing = true;
        StartCoroutine(ProgressEffect());
    }

    IEnumerator ProgressEffect()
    {
        while (progress < 1f)
        {
            // Example: with duration 1 at 60 fps, progress grows about 0.0167 per frame, about 60
            // frames. Duration 0 gives infinity, and Min makes it finish in one frame.
            progress = Mathf.Min(1f, progress + Time.deltaTime / duration);
            newMaterials.ForEach((Material mat) =>
            {
                mat.SetFloat("_Progreess", progress);
            });
            yield return null;
        }
        isConstructing = false;
        isFinished = true;
        SetOriginalMaterials();
    }

    private void SetOriginalMaterials()
    {
        foreach (var original in originalMaterials)
        {
            // Fetches the Renderer again, so each object must still have one.
            original.Key.GetComponent<Renderer>().material = original.Value;
        }
        originalMaterials.Clear();
        // The effect's material copies are no longer on any renderer.
        newMaterials.ForEach(mat => Destroy(mat));
        newMaterials.Clear();
    }

    /// <summary>
    /// Depth-first, with each parent before its own children; the root itself is left out.
    /// </summary>
    private List<GameObject> GetChildren(GameObject parent)
    {
        List<GameObject> allChildren = new List<GameObject>();
        foreach (Transform child in parent.transform)
        {
            allChildren.Add(child.gameObject);
            allChildren.AddRange(GetChildren(child.gameObject));
        }
        return allChildren;
    }
}
