/*
 * Drives the running app end to end through an AppFixture shared by the "app" collection. Tests
 * click menus and context items, fill and press dialogs, answer message boxes, then check the
 * list, the saved XML and a helper log. The ByName orderer runs the tests in name order, and each
 * test inherits whatever the earlier ones left behind, so the Z_ prefix keeps the exit test after
 * J12. Helper log lengths taken as marks limit log checks to lines written after that point.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace mCamView.Tests
{
	/// <summary>
	/// The jobs, driven through the real form's menus and dialogs, in name order; Exit comes last.
	/// </summary>
	[Collection("app")]
	[TestCaseOrderer("mCamView.Tests.ByName", "mCamView.Tests")]
	public class JobTests
	{
		/// <summary>
		/// Shared by every test: it holds the form, its list view, the UI thread, the work
		/// directory and the helper's log.
		/// </summary>
		private readonly AppFixture app;

		public JobTests(AppFixture app)
		{
			this.app = app;
		}

		[Fact]
		public void J01_StartListsSavedCamerasInSavedViewStyle()
		{
			Assert.Equal("mCamView", app.Ui(() => app.Form.Text));
			Assert.Equal(new[] { "Garden", "Door", "Far" }, app.Names());
			Assert.Equal(View.LargeIcon, app.Ui(() => app.List.View));
			// Startup leaves a backup, mCamView.bkp.xml, beside the saved configuration.
			Assert.True(File.Exists(Path.Combine(app.WorkDir, "mCamView.bkp.xml")));
			// Offset 0 searches the whole helper log, so the SYN_REQ to port 6038 may have been
			// written at any time since launch.
			app.WaitLog(0, "SYN_REQ port=6038");
		}

		[Fact]
		public void J02_AddRefusesEmptyNameAndShortCamIDThenAdds()
		{
			app.Click(app.Menu("Options", "Add"));
			Form dialog = app.WaitForm(f => f is CamIDInfo);
			// Fill takes the name, CamID and password in that order, as the checks of
			// entry["CamID"] and entry["Password"] below show.
			app.Fill(dialog, "", "004004004", "pw");
			app.Press(dialog, "OK");
			Assert.Contains("Name is required!", app.Answer("OK"));
			// The dialog stays open after each refusal, so the same one is refilled: first an
			// empty name, then an eight-digit CamID.
			app.Fill(dialog, "Shed", "00400400", "pw");
			app.Press(dialog, "OK");
			Assert.Contains("CamID is not 9 digit-long!", app.Answer("OK"));
			Assert.True(app.Ui(() => dialog.Visible));

			app.Fill(dialog, "Shed", "004004004", "pw");
			app.Press(dialog, "OK");
			// These are waited for rather than asserted at once, because the list and the dialog
			// change only after OK has returned.
			app.WaitFor(() => app.Names().Contains("Shed"));
			app.WaitFor(() => dialog.IsDisposed);
			// The new camera is the last item, and its Tag is the ConfigSetting that stores the
			// typed values.
			VAkos.ConfigSetting entry = app.Ui(() => (VAkos.ConfigSetting)app.List.Items.Cast<ListViewItem>().Last().Tag);
			Assert.Equal("004004004", entry["CamID"].Value);
			Assert.Equal("pw", entry["Password"].Value);
		}

		[Fact]
		public void J03_EditUpdatesEntryListAndFile()
		{
			app.Select("Door", "002002002", "view02");
			app.Click(app.Context("ID / Password"));
			Form dialog = app.WaitForm(f => f is CamIDInfo);
			Assert.Equal("002002002", app.Ui(() => dialog.Controls["camid_textBox"].Text));
			app.Fill(dialog, "Front door", "002002002", "view02");
			app.Press(dialog, "OK");
			// Waiting on mCamView.xml proves the edit was written out, and the absence of "Door"
			// shows the item was replaced, not duplicated.
			app.WaitFor(() => File.ReadAllText(Path.Combine(app.WorkDir, "mCamView.xml")).Contains("Front door"));
			Assert.Contains("Front door", app.Names());
			Assert.True(dialog.IsDisposed);
			Assert.DoesNotContain("Door", app.Names());
		}

		[Fact]
		public void J04_DeleteAsksAndRemovesOnlyOnYes()
		{
			app.Select("Temp", "005005005", "pw");
			app.Click(app.Menu("Options", "Delete"));
			// Answer presses the given button and returns the box's text; answering No must leave
			// Temp in the list.
			Assert.Contains("Are you sure to delete Temp/005005005 ?", app.Answer("No"));
			Assert.Contains("Temp", app.Names());

			app.Click(app.Menu("Options", "Delete"));
			app.Answer("Yes");
			app.WaitFor(() => !app.Names().Contains("Temp"));
			// After Yes, the CamID is also gone from the saved file.
			Assert.DoesNotContain("005005005", File.ReadAllText(Path.Combine(app.WorkDir, "mCamView.xml")));
		}

		[Fact]
		public void J05_DeleteAllEmptiesListKeepsViewStyle()
		{
			app.Unselect();
			app.Click(app.Menu("Options", "Others", "Del all CamID"));
			app.Answer("Yes");
			app.WaitFor(() => app.Names().Length == 0);
			string saved = File.ReadAllText(Path.Combine(app.WorkDir, "mCamView.xml"));
			Assert.DoesNotContain("<Item>", saved);
			// Deleting every camera removes all Item elements but keeps ViewStyle, still large
			// from startup.
			Assert.Contains("<ViewStyle>large</ViewStyle>", saved);
		}

		[Fact]
		public void J06_ViewStyleSwitches()
		{
			app.Unselect();
			app.Click(app.Context("List"));
			app.WaitFor(() => app.Ui(() => app.List.View) == View.List);
			app.Click(app.Context("Icons"));
			app.WaitFor(() => app.Ui(() => app.List.View) == View.LargeIcon);
			// Ending on List leaves the list style for Z_J11 to find in the saved file.
			app.Click(app.Context("List"));
			app.WaitFor(() => app.Ui(() => app.List.View) == View.List);
		}

		private int PlayGarden()
		{
			// Players from earlier tests are killed and the log length is taken as the mark, so
			// only this launch's lines are matched.
			AppFixture.KillPlayers();
			int mark = app.HelperLog().Length;
			app.Select("Garden", "001001001", "view01");
			// Play is taken again only once the last launch has settled, as a user finds.
			app.WaitFor(delegate
			{
				// Each try clicks Play again and waits a second before looking for a PLAY_REQ
				// written after mark.
				app.Click(app.Context("Play"));
				System.Threading.Thread.Sleep(1000);
				return app.HelperLog().Substring(mark).Contains("PLAY_REQ");
			});
			app.WaitLog(mark, "window 0 streams 001001001");
			app.WaitLog(mark, "Pocket Player: rtsp://127.0.0.1/001001001.view01");
			return mark;
		}

		[Fact]
		public void J07_PlayOpensPlayerWithStreamUrl()
		{
			PlayGarden();
		}

		[Fact]
		public void J07_PlayFailuresShowTheReason()
		{
			app.Select("Wrong", "001001001", "nope");
			app.Click(app.Context("Play"));
			Assert.Contains("Password Error", app.Answer("OK"));

			app.Select("Ghost", "009009009", "pw");
			app.Click(app.Context("Play"));
			Assert.Contains("Not found", app.Answer("OK"));

			int mark = app.HelperLog().Length;
			app.Select("Far", "003003003", "view03");
			app.Click(app.Context("Play"));
			Assert.Contains("Failed", app.Answer("OK"));
			// Even a failed play closes its channel with the helper.
			app.WaitLog(mark, "CLOSE_CHANNEL_CONF");
		}

		private _3GPP_settings OpenVideoSettings(string name, string camID)
		{
			app.Select(name, camID, "pw");
			app.Click(app.Context("Video settings"));
			return (_3GPP_settings)app.WaitForm(f => f is _3GPP_settings);
		}

		private Form Update(_3GPP_settings settings, string user, string password)
		{
			app.Press(settings, "Update");
			Form auth = app.WaitForm(f => f is CAuthentication);
			app.Ui(auth, delegate
			{
				auth.Controls["username_textBox"].Text = user;
				auth.Controls["password_textBox"].Text = password;
			});
			app.Press(auth, "OK");
			// The dialog is returned so callers can check that it was disposed or press Cancel on
			// it.
			return auth;
		}

		[Fact]
		public void J08_VideoSettingsShowUpdateAndShowTheChange()
		{
			_3GPP_settings settings = OpenVideoSettings("Garden", "001001001");
			// Shown on the UI thread, not the receive thread that read the reply.
			Assert.False(app.Ui(() => settings.InvokeRequired));
			Assert.Equal(2, app.Ui(() => settings._3gpp_bandwidth_comboBox.SelectedIndex));
			Assert.Equal(1, app.Ui(() => settings._3gpp_resolution_comboBox.SelectedIndex));
			Assert.Equal(5, app.Ui(() => settings._3gpp_frame_rate_comboBox.SelectedIndex));
			Assert.Equal(1, app.Ui(() => settings._3gpp_mic_comboBox.SelectedIndex));
			// The frame rate moves from 5 to 6; reopening the dialog later must show 6, which
			// proves the update was stored and read back.
			app.Ui(settings, delegate { settings._3gpp_frame_rate_comboBox.SelectedIndex = 6; });
			Form auth = Update(settings, "admin", "admin01");
			Assert.Contains("Update OK!", app.Answer("OK"));
			app.WaitFor(() => !app.Ui(() => settings.Visible));
			Assert.True(auth.IsDisposed);

			settings = OpenVideoSettings("Garden", "001001001");
			Assert.Equal(6, app.Ui(() => settings._3gpp_frame_rate_comboBox.SelectedIndex));
			app.Press(settings, "Cancel");
			app.WaitFor(() => !app.Ui(() => settings.Visible));
		}

		[Fact]
		public void J08_VideoSettingsRefuseWrongOrMissingAdmin()
		{
			_3GPP_settings settings = OpenVideoSettings("Garden", "001001001");
			Update(settings, "", "");
			Assert.Contains("Admin username is required!", app.Answer("OK"));
			// The refusal leaves the authentication dialog open, so it is looked up again and
			// cancelled, while the settings dialog stays open for the second try.
			Form auth = app.WaitForm(f => f is CAuthentication);
			app.Press(auth, "Cancel");
			app.WaitFor(() => !app.Ui(() => auth.Visible));

			Update(settings, "admin", "wrong");
			// A wrong admin password ends with "Update failed!" and also closes the settings
			// dialog.
			Assert.Contains("Update failed!", app.Answer("OK"));
			app.WaitFor(() => !app.Ui(() => settings.Visible));
		}

		[Fact]
		public void J08_VideoSettingsOfVs316HideTheMicrophone()
		{
			_3GPP_settings settings = OpenVideoSettings("Door", "002002002");
			Assert.False(app.Ui(() => settings._3gpp_mic_comboBox.Visible));
			Assert.Equal("352 x 240", app.Ui(() => settings._3gpp_resolution_comboBox.Text));
			app.Press(settings, "Cancel");
			app.WaitFor(() => !app.Ui(() => settings.Visible));
		}

		[Fact]
		public void J08_VideoSettingsOfUnknownOrUnreachableCameraFail()
		{
			app.Select("Ghost", "009009009", "pw");
			app.Click(app.Context("Video settings"));
			Assert.Contains("Not found", app.Answer("OK"));

			app.Select("Far", "003003003", "view03");
			app.Click(app.Context("Video settings"));
			Assert.Contains("Failed to get settings!", app.Answer("OK"));
		}

		[Fact]
		public void J09_IpAddressShowsHelperAddressesOnSecondClick()
		{
			app.Click(app.Menu("Options", "Others", "IP address"));
			// The first click only starts GET_IP_ADDR_INFO, so its box is dismissed unread; the
			// second click comes after the reply and shows the addresses.
			app.Answer("OK");
			app.WaitLog(0, "GET_IP_ADDR_INFO");
			System.Threading.Thread.Sleep(500);
			app.Click(app.Menu("Options", "Others", "IP address"));
			string text = app.Answer("OK");
			Assert.Contains("WAN IP Address: 198.51.100.23", text);
			Assert.Contains("Mode: 2", text);
			Assert.DoesNotContain("Unknown", text);
		}

		[Fact]
		public void J10_AboutShowsProductAndVersion()
		{
			app.Click(app.Menu("Options", "About"));
			string text = app.Answer("OK");
			Assert.Contains("Product: mCamView", text);
			Assert.Contains("Version: 1.2.4", text);
		}

		[Fact]
		public void J12_ArrowKeysSteerTheMotorOnlyWithPlayerInFront()
		{
			int mark = PlayGarden();
			// The pause lets the player window appear before it is focused.
			System.Threading.Thread.Sleep(1500);

			AppFixture.Xdotool("search --sync --name \"Pocket Player\" windowfocus");
			System.Threading.Thread.Sleep(500);
			AppFixture.Xdotool("key a Up 8 Left 6");
			Assert.Contains("direction=6 (up) speed=1", app.WaitLog(mark, "MOTOR_MOVING_CONTROL_REQ camid=001001001 direction=6"));
			app.WaitLog(mark, "direction=7");
			app.WaitLog(mark, "direction=8");
			app.WaitLog(mark, "direction=9");
			// Five keys are sent, but exactly four motor requests, directions 6 to 9, must follow.
			Assert.Equal(4, app.HelperLog().Substring(mark).Split('\n').Count(l => l.Contains("MOTOR_MOVING_CONTROL_REQ")));

			mark = app.HelperLog().Length;
			// With the main window in front instead, an Up key must send no motor request within a
			// second.
			AppFixture.Xdotool("search --sync --name \"^mCamView$\" windowfocus");
			System.Threading.Thread.Sleep(500);
			AppFixture.Xdotool("key Up");
			System.Threading.Thread.Sleep(1000);
			Assert.DoesNotContain("MOTOR_MOVING_CONTROL_REQ", app.HelperLog().Substring(mark));
			AppFixture.KillPlayers();
		}

		[Fact]
		public void Z_J11_ExitSavesConfigAndClosesHelper()
		{
			app.Click(app.Menu("Exit"));
			// Exit must end the UI thread within 20 seconds; the helper then logs CLOSE_REQ and
			// the file keeps J06's list style and Garden's CamID.
			Assert.True(app.UiThread.Join(TimeSpan.FromSeconds(20)));
			app.WaitLog(0, "CLOSE_REQ");
			string saved = File.ReadAllText(Path.Combine(app.WorkDir, "mCamView.xml"));
			Assert.Contains("<ViewStyle>list</ViewStyle>", saved);
			Assert.Contains("001001001", saved);
		}
	}
}
