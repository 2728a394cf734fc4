/*
 * Empty class with a parameterless constructor and no state or behaviour.
 */
namespace SalsaMeta
{
    public class FMeta
    {
        public FMeta()
        {
        }
    }
}
