// Stand-in for the host's shared library (MileLio.Commons): the code names under which the host
// finds its extensions.
namespace MileLio.Commons.Properties
{
    public static class ParametrosValues
    {
        public const string EXEC_PROG_AFTER_FACTURA_TALINK = "TALINK";
    }
}
