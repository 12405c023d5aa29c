using System.Linq;
using System.Windows.Controls;

namespace ObtaVio {
	/// <summary>
	/// One attribute of a licence. Name and description come from the attribute, or else from
	/// LicenseController.AttributeDescriptions by Id.
	/// </summary>
	public partial class AttributeItem : UserControl {
		public AttributeItem(Obtavio.Licensing.Attribute attribute) {
			InitializeComponent();
			var description = LicenseController.AttributeDescriptions.FirstOrDefault(a => a.Id == attribute.Id);
			mName.Text = attribute.Name ?? description?.Name ?? attribute.Id.ToString();
			mDescription.Text = attribute.Description ?? description?.Description;
		}
	}
}
