/*
 * Binds a ProjectModel to an MR.Gestures StackLayout through Project, set by the constructor.
 */
using MR.Gestures;
using QuataTix.Models;
namespace QuataTix.Assets.UIHelpers
{
    public class ProjectGridTemplateContainer : StackLayout
    {
        public ProjectModel Project { get; set; }

        public ProjectGridTemplateContainer(ProjectModel project)
        {
            Project = project;
        }
    }
}
