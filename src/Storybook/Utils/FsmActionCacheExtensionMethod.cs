/*
 * Extension helpers for PlayMaker actions that cache a component, or a list of components, taken
 * from a GameObject. They refetch only when the target changes or the cache is empty. Each returns
 * false for a null GameObject and otherwise whether anything was found.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.Utils {
    public static class FsmActionCacheExtensionMethod {
        public static bool RefreshCache<T>(this FsmStateAction action, GameObject go,
            ref GameObject chachedGO, ref T component) {
            if (go == null) {
                return false;
            }

            if (component == null || chachedGO != go) {
                component = go.GetComponent<T>();
                chachedGO = go;
            }

            return component != null;
        }
        
        public static bool RefreshCache<T>(this FsmStateAction action, GameObject go,
            ref GameObject chachedGO, ref List<T> componentList) {
            if (go == null) {
                return false;
            }

            if (componentList.Count == 0 || chachedGO != go) {
                // The caller's list is filled in place rather than replaced.
                go.GetComponents(componentList);
                chachedGO = go;
            }

            return componentList.Count > 0;
        }
    }
}
