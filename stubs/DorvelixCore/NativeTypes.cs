// Stand-in for the native Dorvelix transfer core behind SolnoTia: the native types that SolnoTia's
// pointers name. The real core is a C++ library; here a Client is a small block of unmanaged memory
// that holds the handle of its managed state in Module1.
namespace std
{
    /// <summary>A native string.</summary>
    public struct basic_string
    {
    }

    /// <summary>A native exception.</summary>
    public struct exception
    {
    }
}

namespace dorvelix
{
    /// <summary>The native client: 16 bytes, of which the first 8 hold the handle of its state.</summary>
    public struct Client
    {
        public long Handle;
        public long Reserved;
    }
}
