/*
 * Points the module update server setting at the stub server. It then checks that
 * SelfUpdateCheckDaemon offers an update only when the updater executable exists and the module
 * list advertises a newer version. The tests follow an offered update through download, checksum
 * verification, the status reported to the server and the command line handed to the updater. They
 * also check that a changed file or a path leading outside the module directory is refused.
 * Dispose removes the updater's directory if a test created it, and then the environment.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Util;
using Xunit;

namespace Bspf.Tests
{
	public class SelfUpdateTests : IDisposable
	{
		readonly TestEnvironment env = new TestEnvironment();
		/// <summary>
		/// The updater location comes from SystemUtil. Tests place a dummy file there with
		/// PlaceUpdator, and Dispose deletes its whole directory.
		/// </summary>
		readonly FileInfo updator = SystemUtil.PathOfUpdateApplication;

		public SelfUpdateTests()
		{
			// Settings.Default is shared by the whole process, so each test instance points the
			// update server URL at its own stub.
			Com.Pelvitia.Bspf.Properties.Settings.Default.UrlBaseModuleUpdateServer = env.Server.Origin + "/";
		}

		public void Dispose()
		{
			if (updator.Exists) updator.Directory.Delete(true);
			env.Dispose();
		}

		void PlaceUpdator()
		{
			updator.Directory.Create();
			File.WriteAllText(updator.FullName, "updater");
		}

		/// <summary>
		/// Single throws if there are zero messages or more than one MSG_UPDATE_AVAILABLE message,
		/// so tests that check a second time clear Messages first.
		/// </summary>
		async Task<SelfUpdateInfoDto> Check(TestService service)
		{
			Assert.True(await service.SelfUpdateCheckDaemon.Execute());
			return (SelfUpdateInfoDto)service.Messages.Single(m => m.MessageId == BspfMessageArgs.MSG_UPDATE_AVAILABLE).Argument;
		}

		string ModulesFile { get { return Path.Combine(env.DataDir, "modules", "modules.json"); } }

		string SetupFile { get { return Path.Combine(env.DataDir, "modules", "files", "mpApplicationSetup.exe"); } }

		[Fact]
		public async Task NewerModuleIsOfferedOnlyWithTheUpdaterInPlace()
		{
			var service = env.Start();
			// Without the updater file the check returns false and offers nothing, even though the
			// stub lists a newer module.
			Assert.False(await service.SelfUpdateCheckDaemon.Execute());
			Assert.False(service.HasMessage(BspfMessageArgs.MSG_UPDATE_AVAILABLE));

			PlaceUpdator();
			var dto = await Check(service);
			Assert.Equal("9.0.0", dto.NextVersionString.Substring(0, 5));

			// Replacing 9000000 with 1 in the module list is expected to leave nothing newer, so
			// no update is offered.
			File.WriteAllText(ModulesFile, File.ReadAllText(ModulesFile).Replace("9000000", "1"));
			service.Messages.Clear();
			Assert.False(await service.SelfUpdateCheckDaemon.Execute());
			Assert.False(service.HasMessage(BspfMessageArgs.MSG_UPDATE_AVAILABLE));
		}

		[Fact]
		public async Task ModuleIsDownloadedCheckedReportedAndHandedToTheUpdater()
		{
			var service = env.Start();
			PlaceUpdator();
			var dto = await Check(service);

			await dto.Execute();

			var saved = Path.Combine(service.Setting.GetPathOfSelfUpdateModuleDirectory().FullName, "mpApplicationSetup.exe");
			Assert.Equal(File.ReadAllBytes(SetupFile), File.ReadAllBytes(saved));
			// After a successful download the stub has received exactly one result, with status 9.
			Assert.Equal(9, (int)env.Server.UpdateResults.Single()["status"]);
			// The updater's App reads "<pid>" "<setup file>" (and the setup URL after them).
			var args = dto.CommandLineArgument.Split('"').Where((s, i) => i % 2 == 1).ToArray();
			Assert.Equal(Process.GetCurrentProcess().Id.ToString(), args[0]);
			Assert.Equal(Path.GetFullPath(saved), Path.GetFullPath(args[1]));
		}

		[Fact]
		public async Task WrongChecksumAndForeignPathAreRefused()
		{
			var service = env.Start();
			PlaceUpdator();
			var dto = await Check(service);
			// Appending to the setup file after the list was sent makes the download no longer
			// match its checksum. Execute then throws, no file is kept and status -2 is reported.
			File.AppendAllText(SetupFile, "changed after the list was sent");

			await Assert.ThrowsAnyAsync<Exception>(() => dto.Execute());
			Assert.False(File.Exists(Path.Combine(service.Setting.GetPathOfSelfUpdateModuleDirectory().FullName, "mpApplicationSetup.exe")));
			Assert.Equal(-2, (int)env.Server.UpdateResults.Single()["status"]);

			// A file name that climbs out with "../" must fail and must not create the file in the
			// parent of the module directory.
			File.WriteAllText(ModulesFile, File.ReadAllText(ModulesFile).Replace("\"mpApplicationSetup.exe\"", "\"../mpApplicationSetup.exe\""));
			service.Messages.Clear();
			var outside = await Check(service);
			await Assert.ThrowsAnyAsync<Exception>(() => outside.Execute());
			Assert.False(File.Exists(Path.Combine(service.Setting.GetPathOfSelfUpdateModuleDirectory().Parent.FullName, "mpApplicationSetup.exe")));
		}
	}
}
