// Stand-in for the inspector attribute [Compact] (an editor-layout hint from the BitStrap library).
// It changes nothing at run time.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class CompactAttribute : Attribute { }
