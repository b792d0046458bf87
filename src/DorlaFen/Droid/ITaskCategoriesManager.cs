/*
 * Declares a position-indexed contract over task categories: counting, fetching, adding, deleting
 * by position and name, selecting one for a Note, and an update notification.
 */
using FFNHRLayer;

namespace DorlaFen.Droid
{
     interface ITaskCategoriesManager
    {
     

      

        


        int getTaskCategoryCount();
        TaskCategoriesDetails getTaskCategory(int position);
        void addTaskCategory(string taskCategory, string categorydescription);
        void deleteTaskCategory(int position, string categoryName);
        void setSelectedTaskCategory(int position, Note ev);
        void categoryUpdated();
    }
}
