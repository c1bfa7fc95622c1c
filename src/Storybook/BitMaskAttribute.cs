/*
 * Editor property attribute that carries a type together with layer names for labelling mask bits.
 * The names come from the first LayerAssociation object that Resources.FindObjectsOfTypeAll
 * returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class BitMaskAttribute : PropertyAttribute
    {
        public System.Type propType;
        
        public List<string> propLabels;

        public BitMaskAttribute(System.Type aType, System.Type aLayerAssociationType)
        {
            propType = aType;
            UnityEngine.Object[] aLayerAssociationInstances = Resources.FindObjectsOfTypeAll(aLayerAssociationType);            
            if(aLayerAssociationInstances == null || aLayerAssociationInstances.Length == 0)
            {
                // If no such object is found, propLabels is left null.
                return;
            }            
            LayerAssociation aLayerAssociationInstance = (LayerAssociation)aLayerAssociationInstances[0];
            propLabels = aLayerAssociationInstance.GetLayerNames();
        }
    }
}
