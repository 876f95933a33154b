/*
 * An element whose install and removal stages are set once, at construction.
 */
namespace LORRAVIA
{
    public class StagedElement : ElementBase, IDuration
    {
        public StagedElement(int id, Stage install, Stage removal) : base(id) => (InstallStage, RemovalStage) = (install, removal);

        public Stage InstallStage { get; private set; }

        public Stage RemovalStage { get; private set; }
    }
}
