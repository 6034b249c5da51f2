/*
 * Builds terrain tiles under its own GameObject in response to notifications. TERRAIN_LOAD carries
 * an int ID whose material and up to eight submeshes are loaded from Resources, with one tile
 * instantiated per submesh slot. TERRAIN_UNLOAD destroys the tiles and unloads those assets, and
 * TERRAIN_CHANGE_VISIBLE shows or hides every child. curID records the loaded terrain, with -1
 * meaning none, and listeners live from Awake to OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainMgr : MonoBehaviour
{
    GameObject terrainRoot;

    private int curID;

    private Material _material;
    private GameObject _tileObj;
    private List<Mesh> _meshList = new List<Mesh>();
    private const int SUBMESH_COUNT = 8;

    void Awake()
    {
        Vector3 pos = transform.position;
        // Fixed depth of 49, which is larger than the z MapObj gives ground objects while their y
        // stays below 900.
        pos.z = 49;
        transform.position = pos;
        terrainRoot = gameObject;

        curID = -1;
        _tileObj = Resources.Load<GameObject>("NewTerrain/Prefab/TileObj");

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TERRAIN_LOAD, OnNotifyLoadTerrain);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TERRAIN_UNLOAD, OnNotifyUnloadTerrain);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TERRAIN_CHANGE_VISIBLE, OnNotifyChangeVisible);
    }

    void OnDestroy()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TERRAIN_LOAD, OnNotifyLoadTerrain);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TERRAIN_UNLOAD, OnNotifyUnloadTerrain);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TERRAIN_CHANGE_VISIBLE, OnNotifyChangeVisible);
    }

    private void OnNotifyLoadTerrain(Notification no)
    {
        int terrainID = (int)no.GetInfo(0);
        _loadTerrain(terrainID);
    }

    private void OnNotifyUnloadTerrain(Notification no)
    {
        _unloadTerrain();
    }

    private void OnNotifyChangeVisible(Notification no)
    {
        bool isVisible = (bool)no.GetInfo(0);
        // Includes inactive children so hidden tiles can be shown again; the root is skipped so
        // this component's own object is never deactivated.
        Transform[] transList = terrainRoot.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in transList)
        {
            if (t == terrainRoot.transform)
            {
                continue;
            }
            t.gameObject.SetActive(isVisible);
        }
    }

    private void _loadTerrain(int terrainID)
    {
        // Requesting the terrain already loaded does nothing, so repeated load notifications do
        // not rebuild tiles.
        if (terrainID == curID)
        {
            return;
        }

        // Any previous terrain is torn down first; its tiles are destroyed by Destroy at the end
        // of the frame, after the new ones are created.
        if (curID >= 0)
        {
            _unloadTerrain();
        }

        string materialPath = string.Format("NewTerrain/Material/TerrainMaterial{0}", terrainID);
        string meshPath = string.Format("NewTerrain/Mesh/MeshGroup{0}/Submesh", terrainID);

        _material = Resources.Load<Material>(materialPath);
        // For ID 3 this reads NewTerrain/Mesh/MeshGroup3/Submesh0 through Submesh7. A tile is
        // created even when a submesh is missing, but only meshes that were found are recorded for
        // unloading.
        for (int i = 0; i < SUBMESH_COUNT; ++i)
        {
            string curMeshPath = meshPath + i;
            Mesh curMesh = Resources.Load<Mesh>(curMeshPath);
            if (curMesh != null)
            {
                _meshList.Add(curMesh);
            }
            GameObject newTile = Instantiate(_tileObj, terrainRoot.transform);
            MeshFilter meshFilter = newTile.GetComponent<MeshFilter>();
            MeshRenderer meshRenderer = newTile.GetComponent<MeshRenderer>();
            meshFilter.sharedMesh = curMesh;
            meshRenderer.sharedMaterial = _material;
            meshRenderer.sortingLayerName = "Terrain";
            meshRenderer.sortingOrder = 0;
        }

        curID = terrainID;
    }

    private void _unloadTerrain()
    {
        // Destroys every tile but keeps the root, so the manager and its listeners survive an
        // unload.
        Transform[] transList = terrainRoot.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in transList)
        {
            if (t == terrainRoot.transform)
            {
                continue;
            }
            Destroy(t.gameObject);
        }

        if (_material != null)
        {
            // Releases the material from memory; the reference is cleared so a second unload skips
            // it.
            Resources.UnloadAsset(_material);
            _material = null;
        }

        foreach (Mesh mesh in _meshList)
        {
            Resources.UnloadAsset(mesh);
        }
        _meshList.Clear();

        // Reset so that loading the same ID again is no longer treated as already loaded.
        curID = -1;
    }
}
