/*
 * Keeps one terrain loaded under the DFE root and switches between terrain types. Initial loads a
 * random type, and LoadTerrain creates a TerrainGroup for the type when needed. OnLoadFinish then
 * shows that group, hides the others and destroys every other group, so after a load only the
 * current one remains. Show and Hide toggle the current group and always announce the visibility
 * change through NotificationCenter. The first load ends hidden because of the isPreload flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TilemapManager : Singleton<TilemapManager>
{
    /// <summary>
    /// 当前地形种类
    /// </summary>
    /// <value>The terrain identifier.</value>
    public TerrainType TerrainID { get { return crtType; } }

    /// <summary>
    /// 地形根结点
    /// </summary>
    Transform rootNode;

    /// <summary>
    /// 已加载的地形
    /// </summary>
    Dictionary<TerrainType, TerrainGroup> terrainDic = new Dictionary<TerrainType, TerrainGroup>();

    /// <summary>
    /// 当前地形
    /// </summary>
    TerrainType crtType;

    /// <summary>
    /// 隐藏当前地形
    /// </summary>
    public void Hide()
    {
        if (terrainDic.ContainsKey(crtType))
        {
            terrainDic[crtType].Hide();
        }

        // The notification goes out even when no group is loaded for the current type.
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TERRAIN_CHANGE_VISIBLE, false);
    }

    /// <summary>
    /// 显示当前地形
    /// </summary>
    public void Show()
    {
        if (terrainDic.ContainsKey(crtType))
        {
            terrainDic[crtType].Show();
        }

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TERRAIN_CHANGE_VISIBLE, true);
    }

    /// <summary>
    /// 游戏启动时调用初始化
    /// </summary>
    public void Initial()
    {
        rootNode = DFE.instance.transform;

        LoadRandomTerrain();
    }

    /// <summary>
    /// 载入指定种类的地形
    /// </summary>
    /// <param name="type">地形种类</param>
    public void LoadTerrain(TerrainType type)
    {
        // Called while crtType still names the previous terrain; it announces visibility true, so
        // a load after Hide leaves the terrain visible again, except on the first load.
        Show();

        crtType = type; // 当前类型先赋值，防止载入资源中时调用

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TERRAIN_LOAD, (int)type);

        // 判断地形是否已经加载过了
        if (terrainDic.ContainsKey(type))
        {
            // 隐藏非当前种类的地形
            OnLoadFinish();
        }
        else
        {
            // OnLoadFinish runs after this assignment, so the new group is already in the
            // dictionary during that call.
            terrainDic[type] = new TerrainGroup(type, rootNode, null);
            OnLoadFinish();
        }
    }

    /// <summary>
    /// 载入随机地形
    /// </summary>
    public void LoadRandomTerrain()
    {
        // Range with int bounds excludes the upper one, so the type is 0, 1 or 2.
        int types = UnityEngine.Random.Range(0, 3);

        LoadTerrain((TerrainType)types);
    }

    void OnLoadFinish()
    {
        foreach (var item in terrainDic)
        {
            if (item.Key == crtType)
            {
                item.Value.Show();
            }
            else
            {
                item.Value.Hide();
            }
        }

        // Assets are unloaded only when some group was actually destroyed.
        if (ReleaseUnusedTerrain())
        {
            Resources.UnloadUnusedAssets();
        }

        // Only the first completed load hides its terrain again and sends visibility false; later
        // loads leave it shown.
        if (isPreload)
        {
            Hide();
            isPreload = false;
        }
    }

    /// <summary>
    /// 释放当前未使用的地形
    /// </summary>
    public bool ReleaseUnusedTerrain()
    {
        List<TerrainType> removeList = null;

        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        foreach (var item in terrainDic)
        {
            if (item.Key != crtType)
            {
                if (removeList == null) removeList = new List<TerrainType>();

                removeList.Add(item.Key);
            }
        }

        if (removeList != null)
        {
            foreach (var item in removeList)
            {
                TerrainGroup terrain = terrainDic[item];
                terrain.Release();
                terrainDic.Remove(item);
            }

            return true;
        }

        return false;
    }

    bool isPreload = true;
}

public class TerrainGroup
{
    public readonly TerrainType type;

    tk2dTileMap tileMap;
    Transform obj_layer;
    Transform obj_layer2;

    ResourceRequest obj_request;
    ResourceRequest obj_request2;

    Transform parent;

    Action callback;

    public TerrainGroup(TerrainType type, Transform parent = null, Action callback = null)
    {
        // A null parent falls back to the DFE root. If that is also null, nothing is instantiated,
        // the callback is skipped, and Show, Hide and Release do nothing.
        this.parent = parent == null ? DFE.instance.transform : parent;
        this.obj_request = null;
        this.obj_request2 = null;
        this.callback = callback;

        if (this.parent != null)
        {
            // Prefabs are loaded synchronously from Resources by the type's number: type 2 loads
            // ObjLayer2 and MapObjLayer2 under NewTerrain.
            string path_layer = System.IO.Path.Combine("NewTerrain", string.Format("ObjLayer{0}", (int)type));
            string path_layer2 = System.IO.Path.Combine("NewTerrain", string.Format("MapObjLayer{0}", (int)type));

            obj_layer = GameObject.Instantiate(Resources.Load<GameObject>(path_layer), this.parent).transform;
            obj_layer.localPosition = new Vector3(0, 0, 48);

            obj_layer2 = GameObject.Instantiate(Resources.Load<GameObject>(path_layer2), this.parent).transform;
            obj_layer2.localPosition = new Vector3(0, 0, 48);

            // The callback runs synchronously inside the constructor, after both layers exist.
            if (callback != null) callback();
        }
    }

    ~TerrainGroup()
    {
        obj_request = null;
        obj_request2 = null;
    }

    public void Show()
    {
        if (obj_layer != null) obj_layer.gameObject.SetActive(true);
        if (obj_layer2 != null) obj_layer2.gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (obj_layer != null) obj_layer.gameObject.SetActive(false);
        if (obj_layer2 != null) obj_layer2.gameObject.SetActive(false);
    }

    public void Release()
    {
        // DestroyImmediate removes the objects at once, before the Resources.UnloadUnusedAssets
        // call that OnLoadFinish makes right after.
        if (obj_layer != null) GameObject.DestroyImmediate(obj_layer.gameObject);
        if (obj_layer2 != null) GameObject.DestroyImmediate(obj_layer2.gameObject);
    }
}
