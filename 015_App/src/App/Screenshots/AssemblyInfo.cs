using System.Runtime.CompilerServices;

// The placement rules are internal; the tests reach them from Wpf.Tests.
[assembly: InternalsVisibleTo("Wpf.Tests")]
