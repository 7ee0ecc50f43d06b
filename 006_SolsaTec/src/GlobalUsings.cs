// [CanBeNull] is used in the Office helpers without a using of its namespace.
global using JetBrains.Annotations;
