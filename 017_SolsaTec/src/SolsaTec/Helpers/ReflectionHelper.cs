using System;
using System.Reflection;

namespace SolsaTec.Helpers;

public static class ReflectionHelper
{
    /// <summary>
    /// GetProperty on one type may not return private members of base types, so each ancestor is
    /// tried in turn; the most derived match wins.
    /// </summary>
    private static PropertyInfo GetPropertyInfo(Type type, string propertyName)
    {
        PropertyInfo propInfo = null;
        do
        {
            propInfo = type.GetProperty(propertyName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            type = type.BaseType;
        } while (propInfo == null && type != null);
        return propInfo;
    }

    public static object GetPropertyValue(object obj, string propertyName)
    {
        // Only obj is checked; a null name is passed on to the reflection call.
        if (obj == null)
        {
            throw new ArgumentNullException("obj");
        }

        Type objType = obj.GetType();
        PropertyInfo propInfo = GetPropertyInfo(objType, propertyName);
        if (propInfo == null)
        {
            throw new ArgumentOutOfRangeException("propertyName",
                "Couldn't find property " + propertyName + " in type " + objType.FullName);
        }

        // Throws if the property has no getter.
        return propInfo.GetValue(obj, null);
    }

    public static void SetPropertyValue(object obj, string propertyName, object val)
    {
        if (obj == null)
        {
            throw new ArgumentNullException("obj");
        }

        Type objType = obj.GetType();
        PropertyInfo propInfo = GetPropertyInfo(objType, propertyName);
        if (propInfo == null)
        {
            throw new ArgumentOutOfRangeException("propertyName",
                "Couldn't find property " + propertyName + " in type " + objType.FullName);
        }

        // The value must match the property type; no conversion is done. Throws if no setter
        // exists.
        propInfo.SetValue(obj, val, null);
    }

    /// <summary>
    /// Same walk as for properties: private fields of a base type are found only by asking that
    /// base type.
    /// </summary>
    private static FieldInfo GetFieldInfo(Type type, string fieldName)
    {
        FieldInfo fieldInfo = null;
        do
        {
            fieldInfo = type.GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            type = type.BaseType;
        } while (fieldInfo == null && type != null);
        return fieldInfo;
    }

    public static object GetFieldValue(object obj, string fieldName)
    {
        if (obj == null)
        {
            throw new ArgumentNullException("obj");
        }

        Type objType = obj.GetType();
        FieldInfo fieldInfo = GetFieldInfo(objType, fieldName);
        if (fieldInfo == null)
        {
            throw new ArgumentOutOfRangeException("fieldName",
                "Couldn't find field " + fieldName + " in type " + objType.FullName);
        }

        // Reads from the runtime type, so fields added by a subclass are found too.
        return fieldInfo.GetValue(obj);
    }

    public static void SetFieldValue(object obj, string fieldName, object val)
    {
        if (obj == null)
        {
            throw new ArgumentNullException("obj");
        }

        Type objType = obj.GetType();
        FieldInfo fieldInfo = GetFieldInfo(objType, fieldName);
        if (fieldInfo == null)
        {
            throw new ArgumentOutOfRangeException("fieldName",
                "Couldn't find field " + fieldName + " in type " + objType.FullName);
        }

        // Also writes readonly fields; the value must already have the field's type.
        fieldInfo.SetValue(obj, val);
    }
}
