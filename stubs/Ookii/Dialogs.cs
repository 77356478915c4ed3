// Stand-in for the dialog library behind the namespace Ookii.Dialogs: the code imports the
// namespace and calls nothing in it.
namespace Ookii.Dialogs
{
    public class Placeholder { }
}
