/*
 * Registers its GameObject under a serialized key in GameObjRefManager on Awake, and can then
 * deactivate it so it stays findable while hidden.
 */
using UnityEngine;

namespace RalsaNo
{
  public class GameObjRefSetter : MonoBehaviour
  {
    #region Behaviors
    protected void Awake()
    {
      GameObjRefManager.Instance.AddRef(key, gameObject);
      if (disableAfterSetup)
        gameObject.SetActive(false);
    }
    #endregion //Behaviors

    #region Fields
    [SerializeField] protected string key = null;
    [SerializeField] protected bool disableAfterSetup = false;
    #endregion //Fields
  }
}
