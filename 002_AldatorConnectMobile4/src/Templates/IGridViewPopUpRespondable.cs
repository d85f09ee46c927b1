/*
 * Callback that receives the grid row the user picked.
 */
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.ConnectMobile4.Templates
{
    public interface IGridViewPopUpRespondable
    {
        void RowChosen(TemplateControlDataListItem row);
    }
}
