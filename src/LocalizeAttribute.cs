using System;
// used for fields accepting string as well as StringID
[AttributeUsage(AttributeTargets.Field)]
public class LocalizeAttribute : Attribute
{
    public LocalizeAttribute() { }
}

// used for fields and properties that accept StringID by hardcoded names of the properties
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class LocalizeByPropertyNameAttribute : Attribute
{
    public LocalizeByPropertyNameAttribute() { }
}

// used for classes that accept StringID and the class consists of string properties
[AttributeUsage(AttributeTargets.Class)]
public class LocalizeAllPropertiesByNameAttribute : Attribute
{
    public LocalizeAllPropertiesByNameAttribute() { }
}
