/*
 * Exercises the map plug-in end to end through GameRun, which builds a map from setting strings
 * and exposes the resulting squares, cities, resources, log and poller messages. The tests cover
 * the default hints, how each setting shapes terrain, resources and cities, player starts and
 * important cities, how success and failure are reported, and the command-line example.
 */
using System;
using System.IO;
using System.Linq;
using com.kbs.empire.common.game.hints;
using Example;
using Xunit;

namespace MapMaker400Tests
{
	public class PluginTests
	{
		/// <summary>
		/// Setting names that must all have a default value in a fresh set of hints.
		/// </summary>
		private static readonly string[] READ_BY_PREPARE =
		{
			"311", "LWRAND", "LWVALUE", "CIRAND", "CIVALUE", "FMRAND", "FMVALUE", "CHRAND", "CHVALUE", "DWRAND",
			"DWVALUE", "RB", "RV", "PRRAND", "PRVALUE", "DSVALUE", "UCR", "CRL", "CRH", "UCRATIO", "CRATIOV",
			"UNUMCITIES", "NUMCITIES", "CBE", "CVE", "CSP"
		};

		[Fact]
		public void DescribesThePlugIn()
		{
			MapMaker400 factory = new MapMaker400();
			CDLLHints hints = factory.getMapHints();

			Assert.Equal("400", hints.getInfo().id_);
			Assert.All(READ_BY_PREPARE, attr => Assert.NotNull(hints.getValue(attr)));
			Assert.Equal("75", hints.getValue("LWVALUE"));
			Assert.Equal("true", hints.getValue("UCR"));
			Assert.Equal("false", hints.getValue("UCRATIO"));
			Assert.Equal("false", hints.getValue("UNUMCITIES"));
			// Each call to getMapMaker returns a new maker instance.
			Assert.NotSame(factory.getMapMaker(), factory.getMapMaker());
		}

		[Fact]
		public void PrepareClampsCityCountAndResourceVariance()
		{
			// Asking for one city still gives four, one capital per player. A resource variance of
			// 500 on a base of 100 is held in, so amounts stay between 20 and 180.
			GameRun run = new GameRun("CITY_DISTRO=2", "NUMCITIES=1", "RB=100", "RV=500", "PRVALUE=100").build();

			Assert.Equal(4, run.cities().Count);
			Assert.All(run.cities(), c => Assert.True(c.is_capital_));
			Assert.NotEmpty(run.resources());
			Assert.All(run.resources(), r => Assert.InRange(r.amount, 20u, 180u));
		}

		[Fact]
		public void EdgesRingOnlyTheNonWrappingAxes()
		{
			foreach (bool hwrap in new[] { true, false })
			{
				// Exactly one axis wraps on each pass, so the "E" squares lie only along the two
				// borders of the other axis.
				GameRun run = new GameRun { hwrap_ = hwrap, vwrap_ = !hwrap }.build();
				for (int x = 0; x < run.width_; x++)
					for (int y = 0; y < run.height_; y++)
					{
						bool edge = hwrap ? (y == 0 || y == run.height_ - 1) : (x == 0 || x == run.width_ - 1);
						Assert.Equal(edge, run.terrain(x, y) == "E");
					}
			}
		}

		[Fact]
		public void HigherLandWaterBalanceGivesMoreWater()
		{
			int Water(string lw)
			{
				GameRun run = new GameRun("LWVALUE=" + lw).build();
				// "S" and "A" squares are counted as water.
				return run.callback_.map_.Count(s => s.terrainType_ == "S" || s.terrainType_ == "A");
			}

			Assert.True(Water("90") > Water("20"));
		}

		[Fact]
		public void ClassicTerrainUsesOnlyClassicLetters()
		{
			// Every square, even with these settings at their highest, uses one of the letters S,
			// L, M, F, R, V, E and C.
			GameRun run = new GameRun("311=true", "FMVALUE=100", "DWVALUE=100").build();

			Assert.All(run.callback_.map_, s => Assert.Contains(s.terrainType_, "SLMFRVEC"));
		}

		[Fact]
		public void ResourcesFollowPoorRichAndStayWithinVarianceInsideTheEdges()
		{
			// A poor/rich value of 0 places no resources at all.
			Assert.Empty(new GameRun("PRVALUE=0").build().resources());

			GameRun run = new GameRun("PRVALUE=100", "RB=300", "RV=50").build();
			Assert.NotEmpty(run.resources());
			Assert.All(run.resources(), r =>
			{
				// With a base of 300 and a variance of 50, every amount stays within 300 ± 50, and
				// no resource sits on the outermost rows or columns.
				Assert.InRange(r.amount, 250u, 350u);
				Assert.InRange(r.x, 1, run.width_ - 2);
				Assert.InRange(r.y, 1, run.height_ - 2);
			});

			// No variance gives exactly the base.
			GameRun flat = new GameRun("PRVALUE=100", "RV=0").build();
			Assert.NotEmpty(flat.resources());
			// When no RB is given, every amount is exactly 200.
			Assert.All(flat.resources(), r => Assert.Equal(200u, r.amount));
		}

		[Fact]
		public void EachCityDistributionGivesItsCount()
		{
			// A low of 10 and a high of 15 give between 10 and 14 cities, so the high bound is
			// never reached.
			Assert.InRange(new GameRun("CRL=10", "CRH=15").build().cities().Count, 10, 14);
			// The ratio is raised to 20: 1200 squares give 60 cities.
			Assert.Equal(60, new GameRun("CITY_DISTRO=1", "CRATIOV=10").build().cities().Count);
			Assert.Equal(25, new GameRun("CITY_DISTRO=2", "NUMCITIES=25").build().cities().Count);
			// The original count on 20 x 20: 324 / 50 and 100 / 15 squares of land give 6, raised to 10.
			Assert.Equal(10, new GameRun("CITY_DISTRO=-1") { width_ = 20, height_ = 20 }.build().cities().Count);
		}

		[Fact]
		public void NoCityStandsOnOrNextToAnother()
		{
			// Very little water and 100 cities still leave no two cities on the same square or on
			// touching squares, diagonals included.
			var cities = new GameRun("LWVALUE=1", "CITY_DISTRO=2", "NUMCITIES=100").build().cities();

			Assert.Equal(100, cities.Count);
			for (int i = 0; i < cities.Count; i++)
				for (int j = i + 1; j < cities.Count; j++)
					Assert.True(Math.Max(Math.Abs(cities[i].lx_ - cities[j].lx_), Math.Abs(cities[i].ly_ - cities[j].ly_)) > 1);
		}

		[Fact]
		public void CityEfficiencyAndSpecialisationFollowTheSettings()
		{
			GameRun plain = new GameRun("CITY_DISTRO=2", "NUMCITIES=30", "CBE=200", "CVE=10", "CSP=0").build();
			Assert.All(plain.nonCapitals(), c =>
			{
				// Non-capital efficiency stays within 180 to 220 around a base of 200, and with
				// CSP=0 no non-capital is specialised.
				Assert.InRange(c.prod_eff_, 180, 220);
				Assert.Null(c.spec_);
			});
			// Capitals get "CNUT" whatever the specialisation setting is.
			Assert.All(plain.cities().Where(c => c.is_capital_), c => Assert.Equal("CNUT", c.spec_));

			GameRun special = new GameRun("CITY_DISTRO=2", "NUMCITIES=30", "CSP=100").build();
			Assert.All(special.nonCapitals(), c => Assert.True(c.spec_ == null || UnitData.CITY_PRODUCEABLES.Contains(c.spec_)));
			// With CSP=100, more than half of the non-capitals carry a specialisation.
			Assert.True(special.nonCapitals().Count(c => c.spec_ != null) > special.nonCapitals().Count / 2);
		}

		// One land mass leaves no city count shared by four masses; small islands share one.
		[Theory]
		[InlineData("LWVALUE=1", true)]
		[InlineData("LWVALUE=95", false)]
		public void PlayersStartWithOneCapitalAndTheirStartingCities(string balance, bool noSharedCount)
		{
			GameRun run = new GameRun(balance, "CIVALUE=100", "CITY_DISTRO=2", "NUMCITIES=30");
			// Each of the four players asks for three starting cities.
			run.mparams_.numStartingCities_ = new[] { 3, 3, 3, 3 };
			run.build();
			// The log line "Best Key is 0" appears exactly when the land has one mass.
			Assert.Equal(noSharedCount, run.log().Contains("Best Key is 0"));
			for (int player = 0; player < 4; player++)
			{
				Assert.Single(run.cities(), c => c.owner_ == player && c.is_capital_);
				// Each player owns exactly one capital and between one and three cities, so a
				// player may receive fewer cities than asked for.
				Assert.InRange(run.cities().Count(c => c.owner_ == player), 1, 3);
			}

			GameRun noCapitals = new GameRun(balance, "CIVALUE=100", "CITY_DISTRO=2", "NUMCITIES=30");
			noCapitals.mparams_.needCapitals_ = false;
			Assert.DoesNotContain(noCapitals.build().cities(), c => c.is_capital_);
		}

		[Fact]
		public void ImportantCitiesNumberExactlyWhenNoCountIsShared()
		{
			// One land mass: no city count is shared by four masses.
			GameRun run = new GameRun("LWVALUE=1");
			run.mparams_.needImportant_ = true;
			run.mparams_.numImportant_ = 3;
			run.build();
			Assert.Contains("Best Key is 0", run.log());
			// The important count matches the request exactly.
			Assert.Equal(3, run.important());

			// Fewer spare cities than important ones: they are drawn from all but the capitals.
			GameRun drawn = new GameRun("LWVALUE=1", "CITY_DISTRO=2", "NUMCITIES=30");
			drawn.mparams_.numStartingCities_ = new[] { 4, 4, 4, 4 };
			drawn.mparams_.needImportant_ = true;
			drawn.mparams_.numImportant_ = 20;
			drawn.build();
			Assert.Contains("Best Key is 0", drawn.log());
			Assert.Equal(20, drawn.important());
			// Important cities are never capitals.
			Assert.DoesNotContain(drawn.cities(), c => c.is_important_ && c.is_capital_);
		}

		[Fact]
		public void ImportantCitiesNumberExactlyWhenMassesShareACount()
		{
			GameRun run = new GameRun("LWVALUE=95", "CIVALUE=100", "CITY_DISTRO=2", "NUMCITIES=40");
			// With two players on many small islands, masses do share a count, and the important
			// total is still exactly five.
			run.mparams_.numPositions_ = 2;
			run.mparams_.needImportant_ = true;
			run.mparams_.numImportant_ = 5;
			run.build();
			Assert.DoesNotContain("Best Key is 0", run.log());
			Assert.Equal(5, run.important());
		}

		[Fact]
		public void HandsTheMapToTheGameOrReportsTheFailure()
		{
			GameRun run = new GameRun().build();
			// A successful build hands over one square per map cell and ends the poller messages
			// with the success line.
			Assert.Equal(run.width_ * run.height_, run.callback_.map_.Count);
			Assert.NotEmpty(run.cities());
			Assert.Equal("Informing Engine of Success - Done", run.poller_.messages_.Last());
			Assert.Contains("Prepare done", run.log());

			// A 3 x 3 map for two players fails. The map stays null, and the error message comes
			// just before "MAP_FAIL", which is why Program.Main searches for the last "Map Error"
			// message.
			GameRun tiny = new GameRun { width_ = 3, height_ = 3 };
			tiny.mparams_.numPositions_ = 2;
			tiny.build();
			Assert.Null(tiny.callback_.map_);
			Assert.StartsWith("Map Error : ", tiny.poller_.messages_[^2]);
			Assert.Equal("MAP_FAIL", tiny.poller_.messages_.Last());
		}

		[Fact]
		public void ExampleRunsTheReadmeCommandAndRefusesAnUnknownSetting()
		{
			// Console output is muted while Main runs and restored in finally, so a failing assert
			// does not leave later tests silenced.
			TextWriter stdout = Console.Out, stderr = Console.Error;
			try
			{
				Console.SetOut(TextWriter.Null);
				Console.SetError(TextWriter.Null);
				Assert.Equal(0, Program.Main(new[] { "width=60", "height=40", "players=3", "LWVALUE=50" }));
				// The misspelt "LWVALU" is rejected by setValue, so Main returns 1.
				Assert.Equal(1, Program.Main(new[] { "LWVALU=50" }));
			}
			finally
			{
				Console.SetOut(stdout);
				Console.SetError(stderr);
			}
		}
	}
}
