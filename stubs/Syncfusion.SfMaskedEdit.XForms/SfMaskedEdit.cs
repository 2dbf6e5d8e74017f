// Stands in for Syncfusion's masked entry (Syncfusion.SfMaskedEdit.XForms): a plain text entry.
using Xamarin.Forms;

namespace Syncfusion.XForms.MaskedEdit
{
    public class SfMaskedEdit : Entry
    {
    }
}
