/*
 * Holds per-block level settings: whether the block is an exit, slope, movable or walkable piece,
 * and how it is textured. RemoveInternalFaces strips triangles from the block's shared mesh whose
 * faces point into a neighbouring LevelObject. ApplyTexture picks a theme material when a level
 * loads. IsOnExit tests a player position against the direction that Awake sets from the first
 * child.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class LevelObject : MonoBehaviour
{
    private const float kInternalFaceDistCheck = 0.51f;

    public bool IsMovable;
    public bool AllowWalkThrough;
    public bool IsSlope;
    public bool HasLightmaps = true;
    public bool IncludeInAmbientOcclusion = true;
    public bool IsExit;

    public bool IsConveyor;

    public bool ForceRemoveInternalFaces;
    public bool OverrideInteralFaceRemoval;
    public bool AutoRemoveInternalFaces = true;

    public bool IsWalkable = true;

    public bool AutoApplyMaterial = true;

    public Vector2 SubTextureIndexTop = new Vector3(1, 1);
    public Vector2 SubTextureIndexSides = new Vector3(1, 1);
    public bool TopFlipU;
    public bool TopFlipV;
    public bool SideFlipU;
    public bool SideFlipV;
    public Mesh OriginalMesh;
    private Vector3 ExitDir = new Vector3(0, 1, 0);

    // Use this for initialization
    void Awake()
    {
        // ExitDir defaults to world up. It is replaced by the unit direction toward the first
        // child when the object is an exit that has children.
        if (IsExit && transform.childCount > 0)
        {
            Transform child = transform.GetChild(0);
            ExitDir = child.position - transform.position;
            ExitDir.Normalize();
        }
    }

    void OnLevelWasLoaded(int level)
    {
        ApplyTexture();
    }

    public bool IsOnExit(Vector3 playerPos)
    {
        if (IsExit)
        {
            Vector3 delta = playerPos - transform.position;
            delta.Normalize();
            // Returns true when the player lies within 10 degrees of ExitDir, as seen from the
            // object's origin.
            float angle = Mathf.Abs(Vector3.Angle(delta, ExitDir));
            if (angle < 10f)
            {
                return true;
            }
        }
        return false;
    }

    public void RemoveInternalFaces()
    {
        if (!ForceRemoveInternalFaces && !AutoRemoveInternalFaces)
            return;

        if (GetComponent<MeshFilter>() != null)
        {
            Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
            int walkableLayer = (1 << LayerMask.NameToLayer("Walkable"));

            // Nothing is culled while the mesh is still OriginalMesh. SetTriangles below edits
            // sharedMesh, so the change applies to every renderer that shares that mesh.
            if (mesh != OriginalMesh)
            {
                Vector3[] normals = mesh.normals;
                int[] tris = mesh.GetTriangles(0);
                List<int> newTris = new List<int>();

                Vector3 position = transform.position;
                BoxCollider col = GetComponent<BoxCollider>();
                // Rays start from the box collider's centre when one exists, and otherwise from
                // the transform origin.
                if (col)
                {
                    position = transform.TransformPoint(col.center);
                }

                for (int i = 0; i < tris.Length; i += 3)
                {
                    int idx = tris[i];
                    // Each triangle is judged by the normal of its first vertex, converted into
                    // world space.
                    Vector3 normal = normals[idx];
                    normal = transform.TransformDirection(normal);

                    bool keep = true;

                    if (OverrideInteralFaceRemoval)
                    {
                        //override any checks and keep this face
                        //normally these faces are very small
                    }
                    else
                    {
                        RaycastHit hit;
                        // A face can only be dropped when a ray along its normal, at most
                        // kInternalFaceDistCheck long, hits a Walkable-layer object that carries a
                        // LevelObject.
                        if (Physics.Raycast(position, normal, out hit, kInternalFaceDistCheck, walkableLayer))
                        {
                            GameObject otherGO = hit.transform.gameObject;
                            if (otherGO != null)
                            {
                                LevelObject lo = otherGO.GetComponent<LevelObject>();
                                if (lo != null)
                                {
                                    // ForceRemoveInternalFaces drops any such face. Otherwise the
                                    // face goes when the neighbour has an OriginalMesh and is not
                                    // a slope. It survives whenever one of the pair is movable and
                                    // the other is not.
                                    if (ForceRemoveInternalFaces)
                                    {
                                        keep = false;
                                    }
                                    else
                                    {


                                        //if Im a normal LevelObject and the hit object isnt moveable & doesnt have a custom mesh, we know theres a face
                                        if (lo.OriginalMesh != null && lo.IsSlope == false)
                                        {
                                            keep = false;
                                        }
                                        if (IsMovable != lo.IsMovable)
                                        {
                                            keep = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (keep)
                    {
                        newTris.Add(tris[i]);
                        newTris.Add(tris[i + 1]);
                        newTris.Add(tris[i + 2]);
                    }
                }

                // Only submesh 0 is rewritten, and kept triangles retain their original vertex
                // order.
                mesh.SetTriangles(newTris.ToArray(), 0);
            }
        }
    }

    public void ApplyTexture()
    {
        if (AutoApplyMaterial)
        {
            ThemeDefinition theme = LevelManager.instance.Theme;
            LevelObjectEffects effects = GetComponent<LevelObjectEffects>();
            // LevelObjectEffects gets the first chance. When there is none, or it returns false,
            // the theme material is used, lightmapped or not according to HasLightmaps.
            if (effects == null || !effects.ApplyEffect(theme))
            {
                MeshRenderer meshcomp = GetComponent<MeshRenderer>();
                if (meshcomp != null)
                {
                    meshcomp.sharedMaterial = HasLightmaps ? theme.Shaders.TPageLightmapMat : theme.Shaders.TPageMat;
                }
            }
        }
    }
}
