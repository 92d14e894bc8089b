/*
 * Opens the main form through the harness, which reads its private fields and named controls. It
 * checks that the generated calibration list shows in the first grid, and that the connect button
 * connects and then disconnects on a second click.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    // Jobs 1, 3 and 5: the window as the program starts it, against the stand-ins.
    public class MainWindowTests
    {
        [Fact]
        public void OpensWithTheGeneratedSequence()
        {
            using (var h = new MainHarness())
            {
                var items = h.Field<List<CalibrationItem>>("_fullCalibrationList");
                Assert.NotEmpty(items);
                var grid = h.Control<DataGridView>("dataGridView1");
                // Rows are read on the UI thread, and the test passes if any row's first cell
                // contains the first item's range name.
                Assert.Contains(h.Ui(() => grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value as string).ToList()),
                    text => text != null && text.Contains(items[0].RangeName));
            }
        }

        [Fact]
        public void ConnectFillsIdentityAndASecondClickDisconnects()
        {
            using (var h = new MainHarness())
            {
                h.ConnectAll();
                // The identity fields fill asynchronously, so the test waits for the last of them
                // before it compares all five.
                h.WaitFor(() => h.Control<TextBox>("USBIDSerialTextBox").Text != "", 10, "identity");
                Assert.Equal(new[] { "MT0001", "250101", "00:11:22:33:44:55", "1234", "0001" },
                    new[] { "SerialNumberTextBox", "CalDateTextBox", "MACAddressTextBox", "USBIDPIDTextBox", "USBIDSerialTextBox" }
                        .Select(n => h.Control<TextBox>(n).Text));
                Assert.Contains("525", h.Control<TextBox>("ModelNameTextBox").Text);

                h.Click("ConnectionButton");
                h.WaitFor(() => h.Field<Dictionary<Panel, bool>>("_panelConnected").Values.All(v => !v), 10, "all disconnected");
            }
        }
    }
}
