/*
 * Keeps a registry from string keys to sets of GameObjects, created on first access as a lazy
 * singleton on a new "RefManager" object. Objects are added under a key and later looked up singly
 * or as a group, optionally as a component type.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
  public class GameObjRefManager : MonoBehaviour
  {
    #region Constants
    public const string KeyHackableResource = "hack-res";
    #endregion //Constants

    #region Properties
    public static GameObjRefManager Instance { get { if (_instance == null) _instance = (new GameObject("RefManager")).AddComponent<GameObjRefManager>(); return _instance; } }
    #endregion //Properties

    #region Fields
    protected Dictionary<string, HashSet<GameObject>> refs = new Dictionary<string, HashSet<GameObject>>();
    static GameObjRefManager _instance = null;
    #endregion //Fields

    public void AddRef(string key, GameObject objRef)
    {
      // The set ignores a second add of the same object.
      refs.GetOrAddNew(key).Add(objRef);
    }

    public GameObject GetRef(string key)
    {
      // The order of a set is not defined, so a key with several objects may return any one of
      // them.
      return refs.GetOrDefault(key)?.FirstOrDefault();
    }

    public T GetRef<T>(string key) where T : Component
    {
      var go = GetRef(key);
      return go?.GetComponent<T>();
    }

    public IEnumerable<GameObject> GetRefs(string key)
    {
      return refs.GetOrDefault(key);
    }

    public IEnumerable<T> GetRefs<T>(string key) where T : Component
    {
      var goRefs = GetRefs(key);
      // Objects without a T component give null entries.
      return goRefs?.Select(x => x.GetComponent<T>());
    }
  }
}
