/*
 * Names four page-slider positions, Pending through Managing, valued 0 to 3.
 */
namespace DorlaFen.Droid
{
    public enum PageSliderPosition { Pending, MyTasks, doneTasks, Managing };
}
