/*
 * Spawns a visual-only copy of a prop prefab as a child and tints it with the correct or wrong
 * material. SpawnHologram loads the prefab by id from Resources, clones it under an inactive
 * holder and removes its scripts, root animator and colliders. It then recolours arrow meshes and
 * welds each remaining mesh for smooth normals. SetState flips the tint, and DestroyHologram
 * removes the copy so another can be spawned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HologramProp : MonoBehaviour
{
	public GameObject lastHologram;
	public Material correctMaterial;
	public Material wrongMaterial;
	public Material arrowMaterial;
	public float scale = 1f;

	private MeshRenderer[] myRenderers;
	private bool state;

	public void SpawnHologram(PropPrototypeId id)
	{
		// Only one hologram exists at a time; calls while one exists do nothing until
		// DestroyHologram.
		if (lastHologram != null)
		{
			return;
		}
		
		GameObject prefab = Resources.Load<GameObject>("PropPrefabs/" + id);
		
		// Hide inactive while we inspect/modify the copy - no one sees even the tiniest frame of a bare prefab.
		GameObject holder = new GameObject();
		holder.SetActive(false);
		GameObject instance = Object.Instantiate(prefab, holder.transform);
		
		// Subclasses see the copy while its scripts are still attached.
		OnBeforeComponentsDestroyed(instance);
		
		MonoBehaviour[] behaviours = instance.GetComponentsInChildren<MonoBehaviour>();
		for (int i = 0; i < behaviours.Length; i++)
		{
			// DestroyImmediate removes the scripts before reparenting activates the copy, so none
			// of their Awake or OnEnable run on it.
			DestroyImmediate(behaviours[i]);
		}
		
		// Only the root's Animator is removed; animators on children stay.
		Animator animator = instance.GetComponent<Animator>();
		if (animator != null)
		{
			DestroyImmediate(animator);
		}
		
		instance.transform.SetParent(transform);
		instance.transform.localScale = new Vector3(scale, scale, scale);
		// The holder is empty by now because the copy has been reparented.
		Destroy(holder);

		lastHologram = instance;
		lastHologram.transform.localPosition = Vector3.zero;
		lastHologram.transform.localRotation = Quaternion.identity;
		MeshRenderer[] renderers = lastHologram.GetComponentsInChildren<MeshRenderer>();
		List<MeshRenderer> hologramRenderers = new List<MeshRenderer>();
		for (int j = 0; j < renderers.Length; j++)
		{
			// Objects named exactly "Arrow" get arrowMaterial in every slot and are kept out of
			// myRenderers, so SetState never retints them.
			if (renderers[j].gameObject.name == "Arrow")
			{
				List<Material> arrowMaterials = new List<Material>();
				renderers[j].GetMaterials(arrowMaterials);
				
				for (int materialIndex = 0; materialIndex < arrowMaterials.Count; materialIndex++)
				{
					arrowMaterials[materialIndex] = arrowMaterial;
				}
				
				renderers[j].SetMaterials(arrowMaterials);
			}
			else
			{
				hologramRenderers.Add(renderers[j]);
			}
		}
		myRenderers = hologramRenderers.ToArray();
		state = true;
		// A new hologram always starts with the correct tint.
		UpdateMaterials(true);
		
		Collider[] colliders = instance.GetComponentsInChildren<Collider>();
		for (int k = 0; k < colliders.Length; k++)
		{
			// Colliders use deferred Destroy, so they remain until the end of the frame.
			Destroy(colliders[k]);
		}
		
		for (int k = 0; k < myRenderers.Length; k++)
		{
			myRenderers[k].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			myRenderers[k].receiveShadows = false;
			
			MeshFilter meshFilter = myRenderers[k].GetComponent<MeshFilter>();
			if (meshFilter != null && meshFilter.sharedMesh != null)
			{
				// Assigning .mesh gives this filter its own welded mesh; the prefab's shared mesh
				// is only read.
				meshFilter.mesh = WeldMesh(meshFilter.sharedMesh);
			}
		}
	}

	// Rebuild the mesh with duplicated vertices welded back together, so the recalculated
	// normals come out smooth across former seams.
	private static Mesh WeldMesh(Mesh source)
	{
		Vector3[] vertices = source.vertices;
		Vector2[] uvs = source.uv;
		int[] remap = new int[vertices.Length];
		List<Vector3> weldedVerts = new List<Vector3>(vertices.Length);
		List<Vector2> weldedUvs = uvs.Length > 0 ? new List<Vector2>(vertices.Length) : null;
		Dictionary<Vector3, int> index = new Dictionary<Vector3, int>(vertices.Length);
		
		for (int i = 0; i < vertices.Length; i++)
		{
			// Vertices that round to the same 0.0001 grid point share one index, and the first
			// vertex's position and UV are kept; e.g. x 0.12341 and 0.12344 both map to 0.1234.
			Vector3 key = QuantizeVertex(vertices[i]);
			if (!index.TryGetValue(key, out int cellIndex))
			{
				cellIndex = weldedVerts.Count;
				index[key] = cellIndex;
				weldedVerts.Add(vertices[i]);
				// Only positions and UVs carry over; colours, tangents and source normals are not
				// copied.
				weldedUvs?.Add(i < uvs.Length ? uvs[i] : Vector2.zero);
			}
			remap[i] = cellIndex;
		}
		
		Mesh welded = new Mesh();
		welded.vertices = weldedVerts.ToArray();
		if (weldedUvs != null)
		{
			welded.uv = weldedUvs.ToArray();
		}
		
		welded.subMeshCount = source.subMeshCount;
		for (int s = 0; s < source.subMeshCount; s++)
		{
			int[] triangles = source.GetTriangles(s);
			for (int t = 0; t < triangles.Length; t++)
			{
				// Triangle indices are remapped per submesh, so each material slot keeps its own
				// triangles.
				triangles[t] = remap[triangles[t]];
			}
			welded.SetTriangles(triangles, s);
		}
		
		welded.RecalculateNormals();
		welded.RecalculateBounds();
		
		return welded;
	}

	private static Vector3 QuantizeVertex(Vector3 v)
	{
		return new Vector3(Mathf.Round(v.x * 10000.0f) / 10000.0f, Mathf.Round(v.y * 10000.0f) / 10000.0f, Mathf.Round(v.z * 10000.0f) / 10000.0f);
	}

	protected virtual void OnBeforeComponentsDestroyed(GameObject instance)
	{
	}

	public void DestroyHologram()
	{
		// Does nothing when no hologram exists.
		if (lastHologram != null)
		{
			Destroy(lastHologram);
			lastHologram = null;
			myRenderers = null;
			state = false;
		}
	}

	public void SetState(bool newState)
	{
		if (newState == state)
		{
			return;
		}
		state = newState;
		// Without a hologram only the flag changes, and SpawnHologram later forces it back to
		// true.
		if (myRenderers != null)
		{
			UpdateMaterials(state);
		}
	}
	
	private void UpdateMaterials(bool greenState)
	{
		// Every material slot on each renderer gets the same tint, and the slot count stays the
		// same.
		for (int index = 0; index < myRenderers.Length; index++)
		{
			List<Material> materials = new List<Material>();
			myRenderers[index].GetMaterials(materials);
			
			for (int materialIndex = 0; materialIndex < materials.Count; materialIndex++)
			{
				materials[materialIndex] = greenState ? correctMaterial : wrongMaterial;
			}
			
			myRenderers[index].SetMaterials(materials);
		}
	}
}
