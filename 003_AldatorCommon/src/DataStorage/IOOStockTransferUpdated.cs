/*
 * Declares a single-method contract whose one boolean argument is named updateAsRecipient.
 */
namespace Aldator.Common.DataStorage {
    public interface IOOStockTransferUpdated {
        void ItemUpdated ( bool updateAsRecipient );
    }
}
