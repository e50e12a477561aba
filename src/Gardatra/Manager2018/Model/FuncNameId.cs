/*
 * Holds a mutable record of an integer Id and Priority, plus Classification and FuncName strings.
 */
namespace Gardatra.Manager2018.Model
{
    class FuncNameId
    {
        public int Id { get; set; }
        public string Classification { get; set; }
        public string FuncName { get; set; }
        public int Priority { get; set; }

        public FuncNameId()
        {
        }
    }
}
