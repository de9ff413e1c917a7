/*
 * Checks what program start leaves in place: the plugin interface implementation, the SmartGrid
 * template folder under the application directory, and a shared image list of four images, where a
 * SmartGrid document is given image index 1.
 */
using System.IO;
using Quest.Toad.Implementation;
using Quest.Toad.Interface;
using Quest.Toad.SmartGrid;
using Global = Quest.Toad.Util.Global;
using Xunit;

namespace Quest.Toad.Tests
{
	public class StartTests
	{
		[Fact]
		public void LoaderRegistersThePluginInterfaceAndItsImages()
		{
			Ui.Run(() =>
			{
				Assert.IsType<ToadPluginImplementation>(PluginInterface.Instance);
				Assert.Equal(Path.Combine(Global.ApplicationDirectory, "Templates", "SmartGrid"), Quest.Toad.SmartGrid.Global.TemplateDirectory);
				IDocumentControl document = PluginInterface.Instance.CreateDocumentControl(typeof(SmartGridControl));
				int index = ((Gui.ActionDocument)document.Control).ImageIndex.Value;
				Assert.Equal(1, index);
				Assert.Equal(4, Global.ImageList.Images.Count);
			});
		}
	}
}
