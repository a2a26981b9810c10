/*
 * Checks that made-up registration codes, stored or typed into the Register dialog, are refused,
 * and that a refusal leaves RegCode and IntCode empty.
 */
using System.Windows.Forms;
using Xunit;
using ZalnoLio;

/// <summary>Job 1: the licence check that Main makes first. Only refusals can be shown here.</summary>
public class LicenceTests : Host
{
	[Fact]
	public void MadeUpCodesAreRefusedAndNotStored()
	{
		Set("RegCode", "0123456789ABCDEF");
		Assert.False(new Licence().IsRegistered());
		StaticSystem.DeleteRegValue("RegCode");

		Licence lic = new Licence();
		Assert.False(lic.IsRegistered());
		bool refused = false;
		// The When handlers are queued before ShowDialog so their timers fire inside its modal
		// loop.
		When("Licence", l => Click(l, "Register..."));
		When("Register", r =>
		{
			Field<TextBox>(r, "tbRegister").Text = "1abc-def0-1234-5678";
			Click(r, "Register");
		});
		When("MessageBoxForm", m =>
		{
			refused = true;
			Click(m, "OK");
			When("Licence", l => Click(l, "Exit"));
		});

		Assert.Equal(DialogResult.Cancel, lic.ShowDialog());
		Assert.True(refused);
		Assert.Equal("", StaticSystem.GetRegValue("RegCode"));
		Assert.Equal("", lic.IntCode);
	}
}
