/*
 * Delegates that get or set a member on an instance passed by ref, so a setter on a struct changes
 * the caller's value and not a copy. The Weak forms take the instance as object, and their generic
 * forms still type the value.
 */
using UnityEngine;

namespace SolvoRo.Utilities
{
    // Delegate to be implemented in the concrete parameters classes
    public delegate FieldType ValueGetter<InstanceType, FieldType>(ref InstanceType instance);
    public delegate void ValueSetter<InstanceType, FieldType>( ref InstanceType instance, FieldType  value);

    public delegate object                  WeakValueGetter(ref object instance);
    public delegate FieldType               WeakValueGetter <FieldType>(ref object instance);

    public delegate void                    WeakValueSetter(ref object instance, object value);
    public delegate void                    WeakValueSetter <FieldType>(ref object instance, FieldType value);
}
