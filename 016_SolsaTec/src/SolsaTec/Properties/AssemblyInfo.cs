using System.Runtime.CompilerServices;

// The client's tests reach its internal classes (AccountApi, the DAO executors).
[assembly: InternalsVisibleTo("Client.Tests")]
