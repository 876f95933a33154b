using devDept.Eyeshot.Entities;
using System.Collections.Generic;

namespace LORRAVIA {
    /// <summary>
    /// Reads entities back from a serialized document.
    /// </summary>
    public interface IEntityFactoryReader {
        /// <summary>
        /// Reader counterpart of IEntityFactoryWriter, and it receives the same document, list
        /// element and current element arguments that WriteElement received.
        /// </summary>
        Entity LoadEntity(string entityLabel, SerialHierarchicalDocumentWithMetadata doc, SerialHierarchicalObjectElement element_list, SerialHierarchicalObjectElement current_element);

        /// <summary>
        /// Collects messages produced while loading so callers can report them after LoadEntity
        /// returns rather than failing on the first problem.
        /// </summary>
        IReadOnlyCollection<string> LogMessages { get; }
    }

    /// <summary>
    /// Writes entities into a serialized document.
    /// </summary>
    public interface IEntityFactoryWriter {
        /// <summary>
        /// Any entity written here must be loadable through IEntityFactoryReader.LoadEntity from
        /// the same element layout.
        /// </summary>
        void WriteElement(Entity entity, SerialHierarchicalDocumentWithMetadata doc, SerialHierarchicalObjectElement element_list, SerialHierarchicalObjectElement current_element);
    }
}
