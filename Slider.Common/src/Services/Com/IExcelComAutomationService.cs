/*
 * COM-visible callbacks that report that an Excel link, identified by id and file, was updated or
 * deleted.
 */
using System.Runtime.InteropServices;

namespace Slider.Common.Services.Com
{
	[ComVisible(true)]
	public interface IExcelComAutomationService
	{
		void NotifyExcelLinkUpdated(string id, string file, string sheet, string range);
		void NotifyExcelLinkDeleted(string id, string file);
	}
}
