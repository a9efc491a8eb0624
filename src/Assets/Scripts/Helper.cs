/*
 * Static tag searches under a GameObject: FindChildByTag returns the first direct child with the
 * tag or null, while FindChildrenByTag walks every descendant depth-first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Helper
{
  public static GameObject FindChildByTag(GameObject parent, string tag)
  {
    GameObject child = null;
    foreach (Transform t in parent.transform)
    {
      if (t.gameObject.CompareTag(tag))
      {
        child = t.gameObject;
        break;
      }
    }
    return child;
  }

  public static List<GameObject> FindChildrenByTag(GameObject parent, string tag)
  {
    List<GameObject> children = new List<GameObject>();
    foreach (Transform t in parent.transform)
    {
      if (t.gameObject.CompareTag(tag))
      {
        children.Add(t.gameObject);
      }
      // Recursing after the tag check lists a parent before its own tagged descendants.
      children.AddRange(FindChildrenByTag(t.gameObject, tag));
    }
    return children;
  }
}
