namespace EvriRex.Models
{
    /// <summary>
    /// What ProjectCardView shows.
    /// </summary>
    public class Project
    {
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// What IProjectTaskPageModel navigates to.
    /// </summary>
    public class ProjectTask
    {
    }
}
