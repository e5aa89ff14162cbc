// Stand-in for System.DirectoryServices.AccountManagement.ContextType (.NET Framework; Mono lacks the assembly).
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }
}
