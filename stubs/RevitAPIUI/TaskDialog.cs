// Stand-in for the Revit UI API (RevitAPIUI.dll): the task dialog writes its title and text to the
// console and answers Ok or Yes when offered, else the first button offered.
using System;
using System.Linq;

namespace Autodesk.Revit.UI
{
    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8
    }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return Show(title, mainInstruction, TaskDialogCommonButtons.Close);
        }

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            Console.WriteLine($"[{title}] {mainInstruction}");
            var offered = Enum.GetValues(typeof(TaskDialogCommonButtons)).Cast<TaskDialogCommonButtons>()
                .Where(b => b != TaskDialogCommonButtons.None && buttons.HasFlag(b))
                .ToList();
            var answer = offered.Contains(TaskDialogCommonButtons.Ok) ? TaskDialogCommonButtons.Ok
                : offered.Contains(TaskDialogCommonButtons.Yes) ? TaskDialogCommonButtons.Yes
                : offered.FirstOrDefault();
            return answer == TaskDialogCommonButtons.None ? TaskDialogResult.None : (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), answer.ToString());
        }
    }
}
