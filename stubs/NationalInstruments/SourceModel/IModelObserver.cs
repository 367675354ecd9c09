// Stand-in for the host framework's IModelObserver: told of changes to model elements.
namespace NationalInstruments.SourceModel
{
    public interface IModelObserver
    {
        void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem);

        void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem);

        void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem);

        /// <summary>The element left the model; returns whether the observer stays attached.</summary>
        bool ModelDetached(Element modelElement);
    }
}
