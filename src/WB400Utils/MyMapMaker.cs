/*
 * Builds a random game map: hint values set the generator options, terrain codes are painted onto
 * mapLocs_, then resource spots and cities are chosen and players get starting cities by land
 * mass. getMapHints builds the settings tree whose attribute keys prepare later reads back into
 * fields. buildWorld runs prepMap, MakeMap, AddResources and AddCities in that order and passes
 * the result to the callback. MakeMap fills resources_ and sets land_total_ and wetness_, which
 * AddResources and the default city count in AddCities depend on. AddCities flood-fills land into
 * m_lm_opt and m_land_masses, then RefineLandMasses and PositionUnits assign owners, capitals and
 * important cities.
 */
using System;
using System.Collections.Generic;
using com.kbs.common.thread;
using com.kbs.empire.common.game;
using com.kbs.empire.common.game.hints;
using com.kbs.empire.common.game.map;
using com.kbs.empire.common.game.proc;
using com.kbs.empire.common.util.log;
using com.kbs.empire.common.util.xml;
using com.kbs.empire.worldbuild.common.proc;
using EmpireCommon.com.kbs.empire.common.game.hints;
using EmpireCommon.com.kbs.empire.worldbuild.common.proc;

namespace WB400Utils
{
	// ReSharper disable once InconsistentNaming
	public class MyMapMaker : CMapMaker
	{

		/// <summary>
		/// When set, MakeMap uses substitute codes: shallow rings become S instead of A, K peaks
		/// become M, H and the strip code W become R, and P is never placed.
		/// </summary>
		private bool do311TerrainOnly_ = false;
		private const bool DO311SET = false;

		// ReSharper disable once InconsistentNaming
		private int lwValue_ = 75;
		/// <summary>
		/// Each constant in these pairs is the default shown by getMapHints; prepare overwrites the
		/// matching field from the hints, so the field initialisers only matter before prepare
		/// runs. LWVALUE is also read directly in MakeMap as the chance, in percent, that a spiral
		/// offset becomes land.
		/// </summary>
		private const int LWVALUE = 75;
		// ReSharper disable once InconsistentNaming
		private bool lwRand_ = false;
		// ReSharper disable once InconsistentNaming
		private int ciValue_ = 50;
		private const int CIVALUE = 50;
		// ReSharper disable once InconsistentNaming
		private bool ciRand_ = false;
		// ReSharper disable once InconsistentNaming
		private int fmValue_ = 25;

		/// <summary>
		/// Besides being the hint default, FMVALUE is the spread passed to muddle in the default
		/// city count of AddCities.
		/// </summary>
		private const int FMVALUE = 25;
		// ReSharper disable once InconsistentNaming
		private bool fmRand_ = false;
		// ReSharper disable once InconsistentNaming
		private int chValue_ = 50;
		private const int CHVALUE = 50;
		// ReSharper disable once InconsistentNaming
		private bool chRand_ = false;
		// ReSharper disable once InconsistentNaming
		private int dwValue_ = 50;
		private const int DWVALUE = 50;
		// ReSharper disable once InconsistentNaming
		private bool dwRand_ = false;

		// ReSharper disable once InconsistentNaming
		private int prValue_ = 50;
		private const bool PRRAND = false;
		private const int PRVALUE = 50;
		// ReSharper disable once InconsistentNaming
		private bool prRand_ = false;
		// ReSharper disable once InconsistentNaming
		private int dsValue_ = 100;
		/// <summary>
		/// dsValue_ is a pass chance in percent for every cell in the hot and cold strips; 0 stops
		/// those strips from changing any cell.
		/// </summary>
		private const int DSVALUE = 100;

		// ReSharper disable once InconsistentNaming
		private bool useCityRandom_ = false;
		// ReSharper disable once InconsistentNaming
		private int numCitiesRandHigh_ = 30;
		private const int CITYRANDOMHIGH = 30;
		// ReSharper disable once InconsistentNaming
		private int numCitiesRandLow_ = 20;
		private const int CITYRANDOMLOW = 20;
		// ReSharper disable once InconsistentNaming
		private bool useCityRatio_ = false;
		// ReSharper disable once InconsistentNaming
		private int cityRatioVal_ = 125;
		/// <summary>
		/// prepare raises cityRatioVal_ to at least 20 when ratio mode is on, so the division in
		/// AddCities never uses a smaller divisor there.
		/// </summary>
		private const int CITYRATIOVAL = 125;
		// ReSharper disable once InconsistentNaming
		private int numCitiesVal_ = 20;
		private const int NUMCITIESVAL = 20;
		// ReSharper disable once InconsistentNaming
		private bool useNumCitiesVal_ = false;
		// ReSharper disable once InconsistentNaming
		private bool allowResources_ = true;
		/// <summary>
		/// prepare copies this constant into allowResources_ rather than reading a hint, so
		/// resource placement follows this value alone.
		/// </summary>
		private const bool ALLOWRESOURCES = true;
		// ReSharper disable once InconsistentNaming
		private int cityBaseEff_ = 100;
		private const int CITYBASEEFF = 100;
		// ReSharper disable once InconsistentNaming
		private int cityVarEff_ = 30;
		private const int CITYVAREFF = 30;
		// ReSharper disable once InconsistentNaming
		private int citySpecPerc_ = 10;
		/// <summary>
		/// Also used by the default city count in AddCities as the minimum count and, on wet maps,
		/// as the divisor for the pretend land total.
		/// </summary>
		private const int CITYSPECPERCENT = 10;
		// ReSharper disable once InconsistentNaming
		private int resBase_ = 200;
		/// <summary>
		/// Also used by the default city count in AddCities, both as a divisor of the map size and
		/// as a floor for the cap.
		/// </summary>
		private const int RESBASE = 200;
		// ReSharper disable once InconsistentNaming
		private int resVar_ = 20;
		private const int RESVAR = 20;

		/// <summary>
		/// Each ..._ATTR key must match between the hint built in getMapHints and the
		/// hints.getValue call in prepare, or prepare reads the wrong entry.
		/// </summary>
		private const string DO311SET_ATTR = "311";

		// ReSharper disable once InconsistentNaming
		private const string LWRAND_ATTR = "LWRAND";
		// ReSharper disable once InconsistentNaming
		private const string LWVALUE_ATTR = "LWVALUE";
		// ReSharper disable once InconsistentNaming
		private const string CIRAND_ATTR = "CIRAND";
		// ReSharper disable once InconsistentNaming
		private const string CIVALUE_ATTR = "CIVALUE";
		// ReSharper disable once InconsistentNaming
		private const string FMRAND_ATTR = "FMRAND";
		// ReSharper disable once InconsistentNaming
		private const string FMVALUE_ATTR = "FMVALUE";
		// ReSharper disable once InconsistentNaming
		private const string CHRAND_ATTR = "CHRAND";
		// ReSharper disable once InconsistentNaming
		private const string CHVALUE_ATTR = "CHVALUE";
		// ReSharper disable once InconsistentNaming
		private const string DWRAND_ATTR = "DWRAND";
		// ReSharper disable once InconsistentNaming
		private const string DWVALUE_ATTR = "DWVALUE";

		/// <summary>
		/// Only used as the id of the Resources container; prepare does not read it.
		/// </summary>
		private const string RESOURCES_ATTR = "RES";
		// ReSharper disable once InconsistentNaming
		private const string PRRAND_ATTR = "PRRAND";
		// ReSharper disable once InconsistentNaming
		private const string PRVALUE_ATTR = "PRVALUE";
		// ReSharper disable once InconsistentNaming
		private const string DSVALUE_ATTR = "DSVALUE";

		// ReSharper disable once InconsistentNaming
		private const string USECITYRANDOM_ATTR = "UCR";
		// ReSharper disable once InconsistentNaming
		private const string CITYRANDOMHIGH_ATTR = "CRH";
		// ReSharper disable once InconsistentNaming
		private const string CITYRANDOMLOW_ATTR = "CRL";
		// ReSharper disable once InconsistentNaming
		private const string USECITYRATIO_ATTR = "UCRATIO";
		// ReSharper disable once InconsistentNaming
		private const string CITYRATIOVAL_ATTR = "CRATIOV";
		// ReSharper disable once InconsistentNaming
		private const string NUMCITIESVAL_ATTR = "NUMCITIES";
		// ReSharper disable once InconsistentNaming
		private const string USENUMCITY_ATTR = "UNUMCITIES";
		// ReSharper disable once InconsistentNaming
		private const string CITYBASEEFF_ATTR = "CBE";
		// ReSharper disable once InconsistentNaming
		private const string CITYVAREFF_ATTR = "CVE";
		// ReSharper disable once InconsistentNaming
		private const string CITYSPECPERCENT_ATTR = "CSP";
		
		// ReSharper disable once InconsistentNaming
		private const string RESBASE_ATTR = "RB";
		// ReSharper disable once InconsistentNaming
		private const string RESVAR_ATTR = "RV";

		// ReSharper disable once InconsistentNaming
		private static uint sig_ = 0;
		
		/// <summary>
		/// Radius handed to SpiralRanger for each land stamp; offsets lying exactly at this
		/// distance on either axis are dropped one time in three so stamps are less round.
		/// </summary>
		private const int MASS_RANGE = 5;
		/// <summary>
		/// Phase markers for the sweep loop in LandAndSeaMassSetupFromMap.
		/// </summary>
		private const int LAND = 1;
		private const int SEA = 2;

		/// <summary>
		/// Markers placed at the top of the ushort range for m_lm_opt cells: NO_LM means not yet
		/// visited and SKIP_LM means visited but not land.
		/// </summary>
		public const ushort NO_LM = UInt16.MaxValue;
		public const ushort SEA_LM = UInt16.MaxValue - 2;
		public const ushort REF_LM = UInt16.MaxValue - 1;
		public const ushort SKIP_LM = UInt16.MaxValue - 3;

		/// <summary>
		/// Filled by MakeMap when resources are allowed and written into the map cells by
		/// AddResources.
		/// </summary>
		private readonly List<TempLocValueStruct> resources_ = new List<TempLocValueStruct>();

		/// <summary>
		/// Target count of land cells from MakeMap; AddCities reuses it for the default city count.
		/// </summary>
		private int land_total_ = 0;
		/// <summary>
		/// Percentage of water from MakeMap; above 90 AddCities switches to a count based on map
		/// size instead of land.
		/// </summary>
		private int wetness_ = 0;

		// ReSharper disable once IdentifierTypo
		public static CDLLHints getMapHints()
		{
			// Returns the settings tree in three containers, Terrain, Resources and City, each
			// value keyed by an ..._ATTR constant that prepare reads back. sig_ is static and
			// grows with every lockable and container built, so each call hands out new signature
			// numbers.
			CDLLHints hints = new CDLLHints(new CDLLInfo("400", "World Builder 4.0",
			                                                                         "The Map Maker from Empire Deluxe Enhanced Edition, with a few tweaks. It has" +
			                                                                         " many options that can generate all sorts of maps. Experimentation is a must" +
			                                                                         " with this one!\nBe aware that with some options settings it can can " +
			                                                                         "frequently produce single city island starting positions.", 
				"1.0"));

			// Terrain Settings
			List<CDLLHintInfo> terrain_h = new List<CDLLHintInfo>();
			// Boolean switch read by prepare into do311TerrainOnly_.
			CDLLBoolHintInfo do311_h = new CDLLBoolHintInfo(DO311SET_ATTR, "Use Classic Terrain",
				"Use Classic Empire Deluxe Terrain Only - (No Snow, Peaks, Hills)",
				DO311SET);
			terrain_h.Add(do311_h);

			//Land/Water Ratio
			List<CDLLHintInfo> lw_v = new List<CDLLHintInfo>();
			// Numeric range 1 to 100 with LWVALUE as default; prepare reads it into lwValue_.
			CDLLNumericRangeValueHintInfo lw_nr_h =
				new CDLLNumericRangeValueHintInfo(LWVALUE_ATTR, "Land/Water Balance",
					"Balance between Land and Water with 50 being the fulcrum. High value " +
					"more water, lesser value more land.", 1, 100, LWVALUE);
			lw_v.Add(lw_nr_h);

			// The lockable wraps the value list with a randomise switch whose key, LWRAND_ATTR,
			// prepare reads as a boolean; when true MakeMap ignores the value and draws its own.
			CDLLLockableHintInfo lw_h = new CDLLLockableHintInfo(LWRAND_ATTR
				, "Land/Water Balance Setting", "Land/Water Balance", false,
				lw_v, "Randomize the Land/Water balance when generating the map.",
				sig_++);
			terrain_h.Add(lw_h);


			// LM Sizes
			List<CDLLHintInfo> ci_v = new List<CDLLHintInfo>();
			CDLLNumericRangeValueHintInfo ci_nr_h =
				new CDLLNumericRangeValueHintInfo(CIVALUE_ATTR, "Continents/Islands Balance",
					"Balance between continents (large land masses) vs islands (small land " +
					"masses), with 50 being the fulcrum. High value more islands, lesser value " +
					"more continents.", 1, 100, CIVALUE);
			ci_v.Add(ci_nr_h);

			CDLLLockableHintInfo ci_h = new CDLLLockableHintInfo(CIRAND_ATTR
				, "Continent/Island Setting", "Larger Continents vs Smaller Islands",
				false, ci_v, "Randomize the amount of Continents/Islands balance on the map.",
				sig_++);
			terrain_h.Add(ci_h);

			// Flat/Mountain ratio
			List<CDLLHintInfo> fm_v = new List<CDLLHintInfo>();
			CDLLNumericRangeValueHintInfo fm_nr_h =
				new CDLLNumericRangeValueHintInfo(FMVALUE_ATTR, "Flats/Mountains",
					"Balance between flat terrain and mountainous terrain, with 50 being " +
					"the fulcrum. Higher values mean more mountains, lower value mean more " +
					"flat terrain. Mountains will also generate a few more rivers.", 1, 100, FMVALUE);
			fm_v.Add(fm_nr_h);

			CDLLLockableHintInfo fm_h = new CDLLLockableHintInfo(FMRAND_ATTR
				, "Flat/Mountains Settings", "More mountains or less?", false, fm_v,
				"Randomize the amount of Flatness/Mountains on the map", sig_++);
			terrain_h.Add(fm_h);

			// Dry/Wet ratio
			List<CDLLHintInfo> ch_v = new List<CDLLHintInfo>();
			CDLLNumericRangeValueHintInfo ch_nr_h =
				new CDLLNumericRangeValueHintInfo(CHVALUE_ATTR, "Cold/Hot",
					"Balance between the amount of snow and desert on a map, with 50 being " +
					"the fulcrum. Higher values mean more desert, lower values more snow", 1, 100,
					CHVALUE);
			ch_v.Add(ch_nr_h);

			// Unlike the other balances this range starts at 0, which lets the filter turn off all
			// strip terrain.
			CDLLNumericRangeValueHintInfo ds_nr_h =
				new CDLLNumericRangeValueHintInfo(DSVALUE_ATTR, "Desert/Snow Filter",
					"Desert and Snow terrain are generated through other variables, but sometimes " +
					"you just want things to be clear. This percentage-like value will act as a filter " +
					"to limit those terrains if you wish.", 0, 100, DSVALUE);
			// The filter sits in the Cold/Hot group, so it shares that group's randomise switch in
			// the UI, but prepare reads it separately into dsValue_.
			ch_v.Add(ds_nr_h);


			CDLLLockableHintInfo ch_h = new CDLLLockableHintInfo(CHRAND_ATTR
				, "Cold/Hot Settings", "Set Snow And Desert", false, ch_v,
				"Randomize the amount of Snow/Desert on the map", sig_++);
			terrain_h.Add(ch_h);

			// Temp ratio
			List<CDLLHintInfo> dw_v = new List<CDLLHintInfo>();
			CDLLNumericRangeValueHintInfo dw_nr_h =
				new CDLLNumericRangeValueHintInfo(DWVALUE_ATTR, "Dry/Wet Balance",
					"Amount of moisture on the map. This affects the placement of forests,"
					+ " rivers and swamps. Higher values should produce more of these types"
					+ " of terrain.",
					1, 100, DWVALUE);
			dw_v.Add(dw_nr_h);

			CDLLLockableHintInfo dw_h = new CDLLLockableHintInfo(DWRAND_ATTR
				, "Dry/Wet Settings", "Randomize the amount of non-sea water "
				+ "terrain on the map.", false, dw_v, "Randomize the amount of non-sea water "
				+ "terrain", sig_++);
			terrain_h.Add(dw_h);

			// The container id is not read by prepare; only the ids of the hints inside it are.
			CDLLContainerHintInfo p = new CDLLContainerHintInfo("TERRAIN", "Terrain Settings",
				"Settings which will impact the way terrain is developed.", sig_++, terrain_h);
			hints.addInfo(p);

			// Resources
			List<CDLLHintInfo> res_v = new List<CDLLHintInfo>();

			// prepare raises a base below 1 to 1 before using it.
			CDLLNumericValueHintInfo res_b_nv = new CDLLNumericValueHintInfo
				(RESBASE_ATTR, "Resource Amount Base", "Base value of a resource location"
				, RESBASE, true);
			res_v.Add(res_b_nv);
			CDLLNumericValueHintInfo res_v_nv = new CDLLNumericValueHintInfo
				(RESVAR_ATTR, "Resource Variance", "Variance on value of a resource location", RESVAR, true);
			res_v.Add(res_v_nv);

			// Poor/Rich ratio
			List<CDLLHintInfo> pr_v = new List<CDLLHintInfo>();
			CDLLNumericRangeValueHintInfo pr_nr_h =
				new CDLLNumericRangeValueHintInfo(PRVALUE_ATTR, "Poor/Rich",
					"Amount of resources on the map. A higher value would mean resources are " +
					"readily available.", 1, 100, PRVALUE);
			pr_v.Add(pr_nr_h);

			// Default comes from PRRAND; when on, MakeMap draws its own percentage and adds an
			// extra random amount to each resource value.
			CDLLLockableHintInfo pr_h = new CDLLLockableHintInfo(PRRAND_ATTR
				, "Poor/Rich Settings", "Randomize the amount of resource locations" +
				" on the map or choose your own values.",
				PRRAND, pr_v, "Random Poor/Rich", sig_++);
			res_v.Add(pr_h);

			CDLLContainerHintInfo rs_c_h = new CDLLContainerHintInfo(RESOURCES_ATTR, "Resources",
				"If you are allowing resources, these settings will help you make adjustments to their generation.",
				sig_++, res_v);
			hints.addInfo(rs_c_h);

			// The four lists are parallel: index i of switch_attrs, switch_names, switch_hints and
			// hints_set describe the same radio option, so entries must be added in step.
			List<List<CDLLHintInfo> > hints_set = new List<List<CDLLHintInfo> >();
			List<string> switch_attrs = new List<string>();
			List<string> switch_names = new List<string>();
			List<string> switch_hints = new List<string>();

			List<CDLLHintInfo> rcity_h = new List<CDLLHintInfo>();
			CDLLNumericValueHintInfo rclow_nv = new CDLLNumericValueHintInfo
				(CITYRANDOMLOW_ATTR, "City Random Low", "Low value for city count",
					CITYRANDOMLOW, true);
			rcity_h.Add(rclow_nv);
			CDLLNumericValueHintInfo rchigh_nv = new CDLLNumericValueHintInfo
				(CITYRANDOMHIGH_ATTR, "City Random High", "High value for city count",
					CITYRANDOMHIGH, true);
			rcity_h.Add(rchigh_nv);

			// Key read by prepare into useCityRandom_; AddCities checks random, ratio and fixed
			// count in that order.
			switch_attrs.Add(USECITYRANDOM_ATTR);
			switch_names.Add("Random City Count Settings");
			switch_hints.Add("Randomize the number of cities.");
			hints_set.Add(rcity_h);

			List<CDLLHintInfo> ratio_h = new List<CDLLHintInfo>();

			CDLLNumericValueHintInfo cr_v_nv = new CDLLNumericValueHintInfo
				(CITYRATIOVAL_ATTR, "City Ratio", "Number of map squares per city. The higher the value, the more scarce cities will become.",
					CITYRATIOVAL, true);
			ratio_h.Add(cr_v_nv);

			switch_attrs.Add(USECITYRATIO_ATTR);
			switch_names.Add("City Ratio Settings");
			switch_hints.Add("Use location count for city deployment.");
			hints_set.Add(ratio_h);

			List<CDLLHintInfo> count_h = new List<CDLLHintInfo>();

			CDLLNumericValueHintInfo nc_v_nv = new CDLLNumericValueHintInfo
				(NUMCITIESVAL_ATTR, "Number Of Cities", "Absolute Number of cities to be placed.", NUMCITIESVAL, true);
			count_h.Add(nc_v_nv);

			switch_attrs.Add(USENUMCITY_ATTR);
			switch_names.Add("Number Of Cities Settings");
			switch_hints.Add("Set The Number Of Cities");
			hints_set.Add(count_h);


			// Groups the three city count options as a radio set; if none of their keys reads
			// true, AddCities falls back to the count derived from land and map size.
			CDLLRadioContainerHintInfo crg_h = new CDLLRadioContainerHintInfo("CITY_DISTRO",
				"City Distribution Technique", "Determines the type of city distribution. ",
				sig_++, hints_set, switch_attrs, switch_names, switch_hints, 0);


			List<CDLLHintInfo> city_h = new List<CDLLHintInfo>();
			city_h.Add(crg_h);

			CDLLNumericValueHintInfo btr_hnv = new CDLLNumericValueHintInfo
				(CITYBASEEFF_ATTR, "City Base Efficiency", "Base efficiency for distribution",
					CITYBASEEFF, true);
			city_h.Add(btr_hnv);

			CDLLNumericValueHintInfo vtr_hnv = new CDLLNumericValueHintInfo
				(CITYVAREFF_ATTR, "Efficiency Variance", "Variance on city efficiency", CITYVAREFF, true);
			city_h.Add(vtr_hnv);

			// Percentage range 0 to 100; AddCities compares it against a draw of nextInt(101) per
			// city.
			CDLLNumericRangeValueHintInfo spec_hnv = new CDLLNumericRangeValueHintInfo
				(CITYSPECPERCENT_ATTR, "Percentage Special", "Chance of a city specializing in production", 0, 100, CITYSPECPERCENT);
			city_h.Add(spec_hnv);

			CDLLContainerHintInfo city_c_h = new CDLLContainerHintInfo ("CITY", "City Data",
				"Variables that effect the cities placed on the map", sig_++, city_h);
			hints.addInfo(city_c_h);

			return hints;
		}

		public override void prepare(int mapWidth, bool horzWrap, int mapHeight, bool vertWrap
			, CDLLHints hints, CGameMapParameters mparams, WBQueryI unitData, StringPollerI distributor
				, MapCallbackI callback, string logpath, string logname, int logLevel)
		{
			// The base runs first; the hint reads and clamps below then overwrite each field.
			// Clamping order matters where one value limits another.
			base.prepare(mapWidth, horzWrap, mapHeight, vertWrap, hints, mparams, unitData, distributor, callback, logpath, logname, logLevel);
			do311TerrainOnly_ = EncodeUtil.fromBoolString(hints.getValue(DO311SET_ATTR));
			lwRand_ = EncodeUtil.fromBoolString(hints.getValue(LWRAND_ATTR));
			lwValue_ = EncodeUtil.parseInt(hints.getValue(LWVALUE_ATTR));
			ciRand_ = EncodeUtil.fromBoolString(hints.getValue(CIRAND_ATTR));
			ciValue_ = EncodeUtil.parseInt(hints.getValue(CIVALUE_ATTR));
			fmRand_ = EncodeUtil.fromBoolString(hints.getValue(FMRAND_ATTR));
			fmValue_ = EncodeUtil.parseInt(hints.getValue(FMVALUE_ATTR));
			chRand_ = EncodeUtil.fromBoolString(hints.getValue(CHRAND_ATTR));
			chValue_ = EncodeUtil.parseInt(hints.getValue(CHVALUE_ATTR));
			dwRand_ = EncodeUtil.fromBoolString(hints.getValue(DWRAND_ATTR));
			dwValue_ = EncodeUtil.parseInt(hints.getValue(DWVALUE_ATTR));
			allowResources_ = ALLOWRESOURCES;
			resBase_ = EncodeUtil.parseInt(hints.getValue(RESBASE_ATTR));
			// resBase_ must be at least 1 so the variance check and the nextInt bounds in MakeMap
			// work from a positive base.
			if (resBase_ < 1) resBase_ = 1;
			resVar_ = EncodeUtil.parseInt(hints.getValue(RESVAR_ATTR));
			// Variance must stay below the base; for example base 200 with variance 250 becomes
			// 160.
			if (!(resVar_ < resBase_)) resVar_ = (int)(0.80f * resBase_);
			prRand_ = EncodeUtil.fromBoolString(hints.getValue(PRRAND_ATTR));
			prValue_ = EncodeUtil.parseInt(hints.getValue(PRVALUE_ATTR));
			dsValue_ = EncodeUtil.parseInt(hints.getValue(DSVALUE_ATTR));
			useCityRandom_ = EncodeUtil.fromBoolString(hints.getValue(USECITYRANDOM_ATTR));
			numCitiesRandLow_ = EncodeUtil.parseInt(hints.getValue(CITYRANDOMLOW_ATTR));
			numCitiesRandHigh_ = EncodeUtil.parseInt(hints.getValue(CITYRANDOMHIGH_ATTR));
			// Low is raised to the number of player positions, then capped at high. With 4
			// positions, low 2 and high 30 gives low 4; low 40 with high 30 gives 30.
			if (numCitiesRandLow_ < mparams.numPositions_) numCitiesRandLow_ = mparams.numPositions_;
			if (numCitiesRandLow_ > numCitiesRandHigh_) numCitiesRandLow_ = numCitiesRandHigh_;
			useCityRatio_ = EncodeUtil.fromBoolString(hints.getValue(USECITYRATIO_ATTR));
			cityRatioVal_ = EncodeUtil.parseInt(hints.getValue(CITYRATIOVAL_ATTR));
			// The minimum of 20 applies only when ratio mode is chosen.
			if (useCityRatio_ && cityRatioVal_ < 20) cityRatioVal_ = 20;
			useNumCitiesVal_ = EncodeUtil.fromBoolString(hints.getValue(USENUMCITY_ATTR));
			numCitiesVal_ = EncodeUtil.parseInt(hints.getValue(NUMCITIESVAL_ATTR));
			// A fixed city count is raised to at least the number of player positions.
			if (numCitiesVal_ < mparams.numPositions_) numCitiesVal_ = mparams_.numPositions_;
			logger_.info("City Ratio Value: " + Convert.ToString(cityRatioVal_));
			cityBaseEff_ = EncodeUtil.parseInt(hints.getValue(CITYBASEEFF_ATTR));
			cityVarEff_ = EncodeUtil.parseInt(hints.getValue(CITYVAREFF_ATTR));
			if (cityBaseEff_ < 1) cityBaseEff_ = 1;
			// Same rule as the resource variance: with base 100, variance 120 becomes 80, while 30
			// stays.
			if (!(cityVarEff_ < cityBaseEff_)) cityVarEff_ = (int)(0.80f * cityBaseEff_);
			citySpecPerc_ = EncodeUtil.parseInt(hints.getValue(CITYSPECPERCENT_ATTR));
			logger_.info("Prepare done");
		}

		protected override void buildWorld()
		{
			// Order matters: prepMap resets every cell to S, MakeMap paints terrain and fills
			// resources_, AddResources writes them out and AddCities needs the final terrain. Any
			// exception is logged and reported as MAP_FAIL, and the callback is then not called.
			try
			{
				logger_.info("running");
				prepMap();
				MakeMap();
				AddResources();
				AddCities();
				if (distributor_ != null) distributor_.addMessage("Informing Engine of Success");
				callback_.gotMapAndCities(mapLocs_, cities_, units_, distributor_);
				if (distributor_ != null) distributor_.addMessage("Informing Engine of Success - Done");
			}
			catch (Exception e)
			{
				logger_.info(e);
				if (distributor_ != null) distributor_.addMessage("Map Error : " + e.Message);
				if (distributor_ != null) distributor_.addMessage("MAP_FAIL");
			}
		}

		private void AddResources()
		{
			// Each stored value goes into its cell; MakeMap can pick the same spot twice, and then
			// the later entry overwrites the earlier one.
			logger_.info("Adding resources: " + Convert.ToString(resources_.Count));
			foreach (TempLocValueStruct res_item in this.resources_)
			{
				mapLocs_[mapUtil_.XY2MAP(res_item.loc_.x, res_item.loc_.y)].resources_ = (uint)res_item.value_;
			}
		}

		private void MakeMap()
		{

			WBIntMap lm_set;
			List<CLoc> start_locs;

			if (distributor_ != null) distributor_.addMessage("Making A Map With the 4.00 World Builder");

			// Example: a 100 by 60 map has 6000 cells; a balance of 75 gives land_total_ 1500 and
			// wetness_ 75. In random mode the draw f sets land to f percent and wetness to 100
			// minus f.
			int total_size = mapUtil_.width_ * mapUtil_.height_;
			wetness_ = lwValue_;
			land_total_ = (100 - lwValue_) * total_size / 100;
			if (lwRand_)
			{
				int f = random_.nextInt(100);
				land_total_ = f * total_size / 100;
				wetness_ = 100 - f;
			}


			// Example for 100 by 60: sqrt of 6000 truncates to 77, res 0 becomes 1, and with
			// ciValue_ 50 there are 7 + 77 - 50 = 34 land masses; larger ciValue_ means more
			// masses. Random mode uses 7 + 200 - 2f, so f 50 gives 107.
			int effective_size = (int)Math.Sqrt(mapUtil_.width_ * mapUtil_.height_);
			int res = effective_size / 100;
			if (res == 0) res = 1;
			int land_masses = Math.Max(4, 7 + effective_size - res * (100 - ciValue_));
			if (ciRand_)
			{
				int f = random_.nextInt(100);
				land_masses = 7 + (200 - 2 * f);
			}
			logger_.info("Land Total: " + Convert.ToString(land_total_) + " Land Mass Total " + Convert.ToString(land_masses));

			// Target Land is defined. target_land_ is total land size as a ratio to total map size
			// Number of land Masses is also defined

			// Map Sizes
			lm_set = new WBIntMap();

			// Give each land mass an initial spot
			for (int i = 0; i < land_masses; ++i)
				lm_set.SetValue(i, 1);
			// Expand them to some arbitrary amount (this can be tweaked, or maybe randomized.

			if (distributor_ != null) distributor_.addMessage("Building Land Masses");
			int min_land_amt = land_total_ / 1000;
			if (min_land_amt == 0) min_land_amt = 1;
			// Every mass already holds 1 cell, so the rest of the land budget is dealt in chunks
			// of nextInt(5)+1, trimmed to what remains, to random masses. If land_total_ is not
			// above land_masses the loop does nothing.
			int giveaway = land_total_ - land_masses;

			while (giveaway > 0)
			{
				int ga_amt = random_.nextInt(5) + 1;
				if (ga_amt > giveaway) ga_amt = giveaway;
				var who_gets = random_.nextInt(land_masses);
				lm_set.AddValue(who_gets, ga_amt);
				giveaway -= ga_amt;
			}

			logger_.info("LMS:\n" + lm_set);

			// Example: 34 masses give 17 + 0 + 3 + 1 = 21, so on a 100 by 60 map the spacings are
			// 100/21/2 = 2 and 60/21/2 = 1. A zero spacing on either axis leaves start_locs empty
			// and every mass starts at a random cell.
			int target_ls = land_masses / 2 + land_masses % 2 + land_masses * 10 / 100 + 1;
			start_locs = new List<CLoc>();
			int xspacing = mapUtil_.width_ / target_ls / 2;
			int yspacing = mapUtil_.height_ / target_ls / 2;
			if (xspacing != 0 && yspacing != 0)
			{
				for (int xx = xspacing; xx < mapUtil_.width_; xx += random_.nextInt(xspacing) + xspacing / 2 + 1)
				{
					for (int yy = yspacing; yy < mapUtil_.height_; yy += random_.nextInt(yspacing) + yspacing / 2 + 1)
					{
						start_locs.Add(new CLoc(xx, yy));
					}
				}
			}
  
			// This "for" will do all of the map-building.

			int total_land_pieces = 0;
			if (distributor_ != null) distributor_.addMessage("Filling Land Masses");
			// Each mass takes a seed from start_locs without replacement; once they run out, seeds
			// are random cells.
			for (int land_no = 0; land_no < land_masses; ++land_no)
			{
				// Go For it!
				bool done = false;
				int n_redos = 0;
				int lm_size = lm_set.valueOf(land_no);

				int x;
				int y;

				// Set the landmass starting point to the target area.
				if (start_locs.Count > 0)
				{
					var lsi = random_.nextInt(start_locs.Count);
					var temp_loc = start_locs[lsi];
					start_locs.RemoveAt(lsi);
					
					x = temp_loc.x;
					y = temp_loc.y;
				}
				else
				{
					x = random_.nextInt(mapUtil_.width_);
					y = random_.nextInt(mapUtil_.height_);
				}

				// Go until deemed satisfactory
				while (!done && n_redos < 50)
				{	
					// The inner loop ends when the mass budget is spent or after 50 stamps whose
					// centre was already land; the outer loop repeats this up to 50 times, keeping
					// the drifted centre and the remaining budget. A mass that never fills is left
					// smaller.
					int n_rsets = 0;
					while (lm_size > 0 && n_rsets < 50)
					{
						if (mapLocs_[mapUtil_.XY2MAP(x,y)].terrainType_ == "L")
						{
							n_rsets += 1;
						}

						// Picks whether the spiral offsets are applied as x,y or swapped, giving
						// different stamp orientations.
						int dir = random_.nextInt(2);

						// We have to make our land mass!

						SpiralRanger tst = new SpiralRanger(MASS_RANGE, random_);
						int[] value = tst.getValue();
						while (value != null)
						{
							int xx = value[0];
							int yy = value[1];
							// The next offset is fetched before this one is used so every continue
							// below still advances the spiral until getValue returns null.
							value = tst.getValue();

							// Put a corner cutter so not so circular
							if ((Math.Abs(xx) == MASS_RANGE || Math.Abs(yy) == MASS_RANGE) && random_.nextInt(3) == 0)
							{
								continue;
							}

							// While budget remains each offset is kept with chance LWVALUE percent
							// (75); once lm_size reaches 0 the rest of the spiral is only drained.
							if (!(lm_size > 0 && random_.nextInt(100) < LWVALUE))
								continue;

							int sx;
							int sy;
							if (dir > 0)
							{
								sy = y + yy;
								sx = x + xx;
							}
							else
							{
								sy = y + xx;
								sx = x + yy;
							}

							// wrap around for the "set" coords
							if (sx < 0) sx += mapUtil_.width_;
							if (!(sx < mapUtil_.width_)) sx -= mapUtil_.width_;
							if (sy < 0) sy += mapUtil_.height_;
							if (!(sy < mapUtil_.height_)) sy -= mapUtil_.height_;

							// Cells already land do not use up the budget, so overlapping stamps
							// grow the mass outward.
							if (mapLocs_[mapUtil_.XY2MAP(sx,sy)].terrainType_ == "L")
								continue;

							mapLocs_[mapUtil_.XY2MAP(sx,sy)].terrainType_ = "L";

							// Counts land actually placed; the mountain, forest and jungle amounts
							// are percentages of this total rather than of land_total_.
							total_land_pieces += 1;

							// Now - Surround the land piece with some shallow water
							for (int ii = -1; !(ii > 1); ++ii)
							{
								for (int jj = -1; !(jj > 1); ++jj)
								{
									if (ii == 0 && jj == 0) continue;
									int new_x = sx + ii;
									int new_y = sy + jj;

									// boundaries!
									if (new_x < 0) new_x += mapUtil_.width_;
									if (!(new_x < mapUtil_.width_)) new_x -= mapUtil_.width_;
									if (new_y < 0) new_y += mapUtil_.height_;
									if (!(new_y < mapUtil_.height_)) new_y -= mapUtil_.height_;

									if (mapLocs_[mapUtil_.XY2MAP(new_x,new_y)].terrainType_ == "L")
										continue;
									if (!do311TerrainOnly_)
										mapLocs_[mapUtil_.XY2MAP(new_x, new_y)].terrainType_ = "A";
									else mapLocs_[mapUtil_.XY2MAP(new_x, new_y)].terrainType_ = "S";
								}
							}

							lm_size -= 1;
						}

						// change the starting point
						x += random_.nextInt(5)*random_.nextInt(2) > 0 ? 1 : -1;
						y += random_.nextInt(5)*random_.nextInt(2) > 0 ? 1 : -1;

						// boundaries
						if (x < 0) x = mapUtil_.width_ - 1;
						if (y < 0) y = mapUtil_.height_ - 1;
						if (!(y < mapUtil_.height_)) y -= mapUtil_.height_;
						if (!(x < mapUtil_.width_)) x -= mapUtil_.width_;

					}

					// redo if no size reached!
					if (lm_size == 0)
					{
						done = true;
					}

					n_redos += 1;
				}	
			}

			// Add Mountains/Hills.
			int mf = fmValue_;
			if (fmRand_)
				mf = random_.nextInt(100);

			// Three peak amounts come from mf: a twelfth for K, a third for M and a half for H.
			// Example fmValue_ 25 with 1500 land pieces: 2, 8 and 12 percent give 30 K, 120 M and
			// 180 H cells.
			int mf_3 = mf / 12;
			if (!(mf_3 > 0)) mf_3 = 0;

			int mf_1 = mf / 3;
			int mf_2 = mf / 2;

			int mf_1_count = total_land_pieces * mf_1 / 100;
			int mf_3_count = total_land_pieces * mf_3 / 100;
			int mf_2_count = total_land_pieces * mf_2 / 100;

			if (distributor_ != null) distributor_.addMessage("Elevated Terrain");

			// Make Mountain/Hill Clusters

			int fuse = 0;

			// fuse counts only failed attempts, a centre not on plain land or a cluster that
			// placed nothing; after 1000 failures the remaining amounts are abandoned.
			while ((mf_2_count > 0 || mf_1_count > 0 || mf_3_count > 0) && fuse < 1000)
			{
				var rsi_x = random_.nextInt(mapUtil_.width_);
				var rsi_y = random_.nextInt(mapUtil_.height_);

				if (mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_ != "L")
				{
					fuse += 1;
					continue;
				}

				// The two Xes --
				int rot1 = (mf - 50) % 10;
				int crd = random_.nextInt(2);
				int crs1 = 1 + crd;
				int crs2 = 2 + crd;

				switch (rot1)
				{
					case 0:
					// N Rotation
						break;
					case 1:
						crs1 += 1;
						crs2 += 1;
						break;
					case 2:
						crs1 += 2;
						crs2 += 2;
						break;
					case 3:
						crd += 1;
						crs1 += 2;
						crs2 += 3;
						// NE
						break;
					case 4:
						crd += 1;
						crs1 += 3;
						crs2 += 3;
						break;
					case 5:
						crd += 2;
						crs1 += 4;
						crs2 += 5;
						break;
					default: break;
				}

				bool l_placed = false;

				for (int tl = -crs2; !(tl > crs2); tl++)
				{
					for (int lr = -crs2; !(lr > crs2); lr++)
					{
						// A quarter of the cluster cells are skipped so clusters look ragged.
						if (random_.nextInt(4) == 0) continue;
						string place = "B";  // barren heh

						// The outer ring places only half the time and prefers H, the middle ring
						// prefers M and the core prefers K; each falls back to whichever amount is
						// still open and stays B once all are spent.
						if (Math.Abs(tl) > crs1 || Math.Abs(lr) > crs1)
						{
							if (random_.nextInt(2) != 0)
							{
								if (mf_2_count > 0) place = "H";
								else if (mf_1_count > 0) place = "M";
								else if (mf_3_count > 0) place = "K";
							}
						}
						else if (Math.Abs(tl) > crd || Math.Abs(lr) > crd)
						{
							if (mf_1_count > 0) place = "M";
							else if (mf_3_count > 0) place = "K";
							else if (mf_2_count > 0) place = "H";
						}
						else
						{
							if (mf_3_count > 0) place = "K";
							else if (mf_1_count > 0) place = "M";
							else if (mf_2_count > 0) place = "H";
						}

						if (place == "B") continue;
						int new_x = rsi_x + tl;
						int new_y = rsi_y + lr;

						// Unlike land stamping, clusters do not wrap: cells off the map are
						// skipped.
						if (!(new_x < 0 || new_x >= mapUtil_.width_ || new_y < 0 || new_y >= mapUtil_.height_))
						{
							// Only plain land changes, so each peak cell is counted once. In
							// substitute mode a K still uses up the K amount while painting M, and
							// H paints R.
							if (mapLocs_[mapUtil_.XY2MAP(new_x, new_y)].terrainType_ == "L")
							{
								if (place == "K")
								{
									mf_3_count -= 1;
									if (do311TerrainOnly_) place = "M";
								}
								else if (place == "M")
								{
									mf_1_count -= 1;
								}
								else
								{
									mf_2_count -= 1;
									if (do311TerrainOnly_) place = "R";
								}
								l_placed = true;
								mapLocs_[mapUtil_.XY2MAP(new_x, new_y)].terrainType_ = place;
							}
						}
					}
				}

				// A cluster that placed any cell does not add to fuse, so the loop keeps going as
				// long as clusters succeed.
				if (l_placed)
				{
					continue;
				}
				
				fuse += 1;

			}

			if (distributor_ != null) distributor_.addMessage("Hot and Cold Terrain");

			// Add Hot and Cold
			// Hot and Cold Strips
			int tc = chValue_;

			if (chRand_)
				tc = random_.nextInt(100);

			// Example height 60 with tc 50: tc_c = 3000/500 = 6 and tc_s = 12 + 6 - 6 = 12 rows
			// per polar strip; a larger tc widens the middle band and narrows the strips.
			int tc_c = tc * mapUtil_.height_ / 500;
			int tc_s = 20 * mapUtil_.height_ / 100 + 10 * mapUtil_.height_ / 100 - tc_c;
			// Base values
			int hv = dwValue_;
			if (dwRand_)
				hv = random_.nextInt(100);

			// Example hv 50 gives ccut 62. In the top strip a land cell changes when nextInt(162)
			// falls under 62 minus its row, so row 0 passes below 62 and row 11 below 51; it must
			// first pass the dsValue_ filter.
			int ccut = tc_s + hv;
			for (int yy = 0; yy < tc_s; yy++)
			{
				for (int xx = 0; xx < mapUtil_.width_; xx++)
				{
					if (mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ != "L") continue;
					if (random_.nextInt(100) >= dsValue_) continue;
					int rv = random_.nextInt(tc_s + 150);
					if (!(rv < ccut - yy)) continue;
					if (!do311TerrainOnly_)
						mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ = "W";
					else {
						mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ = "R";
					}
				}
			}
			// The bottom strip measures distance as height minus row, so the last row uses 1
			// rather than 0.
			for (int yy = mapUtil_.height_ - 1; yy > mapUtil_.height_ - 1 - tc_s; yy--)
			{
				for (int xx = 0; xx < mapUtil_.width_; xx++)
				{
					if (mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ != "L") continue;
					if (random_.nextInt(100) >= dsValue_) continue;
					int rv = random_.nextInt(tc_s + 150);
					if (!(rv < ccut - (mapUtil_.height_ - yy)))
						continue;


					if (!do311TerrainOnly_)
						mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ = "W";
					else
						mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ = "R";
				}
			}
			// Example height 60 with tc_c 6 covers rows 24 to 35. A land cell becomes R when
			// nextInt(250) is below tc + 100 - hv minus |tc_c - (row - 30)|: row 24 gives 50 + 50
			// - 12 = 88, row 35 gives 99.
			for (int yy = mapUtil_.height_ / 2 - tc_c; yy < mapUtil_.height_ / 2 + tc_c; yy++)
			{
				for (int xx = 0; xx < mapUtil_.width_; xx++)
				{
					if (mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ != "L") continue;
					if (random_.nextInt(100) >= dsValue_) continue;
					int rv = random_.nextInt(250);
					if (rv < tc + (100 - hv) - Math.Abs(tc_c - (yy - mapUtil_.height_ / 2)))
						mapLocs_[mapUtil_.XY2MAP(xx, yy)].terrainType_ = "R";
				}
			}
			// Add Forests
			// With tc 50 and hv 50, fpct is 5 - 0 + 12 = 17 percent, so 1500 land squares give 255
			// forest squares.
			int fpct = 5 - Math.Abs(tc - 50) / 5 + hv / 4;
			int forest_count = total_land_pieces * fpct / 100;
			logger_.info("FTotal: " + Convert.ToString(forest_count));
			fuse = 0;
			// Each round starts at a plain land cell from getAClearLoc and walks, turning cells
			// into F while it keeps landing on plain land; a walk step tries up to 5 random
			// directions with validLoc, and the moved location is read back from tmpl.
			while (forest_count > 0 && fuse < 1000)
			{

				// A null means no plain land is left, which ends forest placement outright.
				CLoc tmp = getAClearLoc();
				if (tmp == null) { break; }
				var rsi_x = tmp.x;
				var rsi_y = tmp.y;
				bool did_one = false;

				// For drawing spot
				while (mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_ == "L" && forest_count > 0)
				{
					did_one = true;
					mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_ = "F";
					forest_count -= 1;
					int fu = 0;

					while (!(fu > 4))
					{
						CLoc tmpl = new CLoc(rsi_x, rsi_y);
						int steer = random_.nextInt(8);
						if (!mapUtil_.validLoc(tmpl, CMapUtil.XDir(steer), CMapUtil.YDir(steer)))
						{
							fu++;
						}
						else
						{
							rsi_x = tmpl.x;
							rsi_y = tmpl.y;
							break;
						}
					}
				}
				// Only rounds that placed nothing count toward the 1000 fuse limit.
				if (!did_one) fuse += 1;
			}
			logger_.info("FTotal Done: " + Convert.ToString(forest_count));

			// Add Jungles, Deserts, Swamps
			int jungle_pct = hv / 5 + mf / 10;
			int jungle_count = jungle_pct * total_land_pieces / 100;

			logger_.info("R_COUNT: " + Convert.ToString(jungle_count));

			// hv above 50 gives a cut of (hv - 50) / 2, otherwise 10. For example, 50
			// gives 10, 52 gives 1, 70 gives 10 and 100 gives 25 percent of placements as "P".
			int desert_pct_cut = (hv - 50) > 0 ? (hv - 50) / 2 : 10;

			fuse = 0;

			// Each round walks from a plain land cell one step left, right, up or down. Any cell
			// that is not S, A, V or P is overwritten, including forest and peaks. Hitting one of
			// those four sends the walk back to the last placed cell; three hits in a row end it.
			while (jungle_count > 0 && fuse < 1000)
			{
				CLoc tmp = getAClearLoc();

				if (tmp == null) { break; }
				var rsi_x = tmp.x;
				var rsi_y = tmp.y;
				int start_x = rsi_x;
				int start_y = rsi_y;
				bool j_placed = false;
				int drunk = 0;

				while (jungle_count > 0 && drunk < 3)
				{
					if (!(rsi_x >= 0 && rsi_y >= 0 && rsi_x < mapUtil_.width_ && rsi_y < mapUtil_.height_))
					{
						break;
					}
					if (mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_ == "S" || mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_ == "A" || mapLocs_[mapUtil_.XY2MAP(rsi_x, rsi_y)].terrainType_ == "V" || mapLocs_[mapUtil_.XY2MAP(rsi_x, rsi_y)].terrainType_ == "P")
					{
						drunk += 1;
						rsi_x = start_x;
						rsi_y = start_y;
					}
					else
					{
						int rb = random_.nextInt(100);
						// P is drawn with chance desert_pct_cut percent, and never in substitute
						// mode.
						if (rb < desert_pct_cut && !do311TerrainOnly_)
							mapLocs_[mapUtil_.XY2MAP(rsi_x, rsi_y)].terrainType_ = "P";
						else mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_ = "V";

						j_placed = true;
						jungle_count -= 1;
						drunk = 0;

						start_x = rsi_x;
						start_y = rsi_y;
					}


					int xy_flag = random_.nextInt(2);
					int xy_amt = random_.nextInt(2);
					if (xy_flag == 0)
						rsi_x += (xy_amt == 0) ? -1 : 1;
					else rsi_y += (xy_amt == 0) ? -1 : 1;

					// validLoc is asked to move chk from 0,0 by the walked coordinates, so a
					// wrapped position comes back in chk; a false result ends the walk.
					CLoc chk = new CLoc(0, 0);
					if (!mapUtil_.validLoc(chk, rsi_x, rsi_y))
					{
						break;
					}
					rsi_x = chk.x;
					rsi_y = chk.y;
				}

				if (!j_placed) fuse += 1;

			}

			logger_.info("R_COUNT DONE: " + Convert.ToString(jungle_count));

			// Add the Edges!
			if (!mapUtil_.vwrap_)
			{
				// Without vertical wrap the top and bottom rows become E, overwriting land placed
				// there; the columns follow the same rule for horizontal wrap. Land counts
				// computed earlier still include those cells.
				for (int xer = 0; xer < mapUtil_.width_; xer++)
				{
					mapLocs_[mapUtil_.XY2MAP(xer, 0)].terrainType_ = "E";
					mapLocs_[mapUtil_.XY2MAP(xer, mapUtil_.height_ - 1)].terrainType_ = "E";
				}
			}

			if (!mapUtil_.hwrap_)
			{
				for (int yer = 0; yer < mapUtil_.height_; yer++)
				{
					mapLocs_[mapUtil_.XY2MAP(0, yer)].terrainType_ = "E";
					mapLocs_[mapUtil_.XY2MAP(mapUtil_.width_ - 1, yer)].terrainType_ = "E";
				}
			}

			if (allowResources_)
			{
				if (distributor_ != null) distributor_.addMessage("Resources....");
				int res_pct = prValue_;
				if (prRand_)
				{
					res_pct = random_.nextInt(101);
				}

				// Example 100 by 60: 6000/70 = 85 candidate spots, and a percentage of 50 gives 42
				// resources. Random mode draws the percentage from nextInt(101).
				int res_ct = res_pct * ((mapUtil_.width_ * mapUtil_.height_) / 70) / 100;
				for (int i = 0; i < res_ct; ++i)
				{
					// On a non-wrapping axis the first and last row or column are avoided; the
					// spot is not checked against terrain.
					var r_x = mapUtil_.hwrap_ ? random_.nextInt(mapUtil_.width_) : random_.nextInt(mapUtil_.width_ - 2) + 1;
					var r_y = mapUtil_.vwrap_ ? random_.nextInt(mapUtil_.height_) : random_.nextInt(mapUtil_.height_ - 2) + 1;
				
					var n_rv = new TempLocValueStruct(new CLoc(r_x, r_y));

					if (prRand_)
					{
						// Fixed mode gives resBase_ plus or minus nextInt(resVar_); random mode
						// also adds up to nine tenths of the base. Math.Max keeps each nextInt
						// bound at least 1. Only positive values are kept.
						n_rv.value_ = resBase_ + random_.nextInt(Math.Max(9 * resBase_ / 10, 1)) +
						(random_.nextInt(2) == 0 ? 1 : -1) * random_.nextInt(Math.Max(resVar_, 1));
					}
					else n_rv.value_ = resBase_ +
					(random_.nextInt(2) == 0 ? 1 : -1) * random_.nextInt(Math.Max(resVar_, 1));

					if (n_rv.value_ > 0) resources_.Add(n_rv);
				}
			}
			if (distributor_ != null) distributor_.addMessage("Geography complete");
		}

		// ReSharper disable once IdentifierTypo
		private CLoc getAClearLoc()
		{
			// Scans forward from a random cell through mapLocs_, wrapping from the end to index 0,
			// and returns the first plain land cell as x,y; a full loop without one returns null.
			var rsi_x = random_.nextInt(mapUtil_.width_);
			var rsi_y = random_.nextInt(mapUtil_.height_);
			var start = mapUtil_.XY2MAP(rsi_x, rsi_y);

			var now = start;
			while (mapLocs_[now].terrainType_ != "L")
			{
				now += 1;
				// wrap around
				if (!(now < mapLocs_.Count)) now = 0;

				if (now == start) return null;
			}

			return mapUtil_.MAP2XY(now);
		}


		private void AddCities()
		{
			if (distributor_ != null) distributor_.addMessage("Placing Cities");
			int ci_count = 0;

			// and place cities
			if (useCityRandom_)
			{
				// Random mode gives low plus nextInt(high - low); with low 20 and high 30 that is
				// 20 plus nextInt(10). Equal bounds give exactly low.
				ci_count = numCitiesRandLow_;
				var tci_d = numCitiesRandHigh_ - numCitiesRandLow_;
				if (tci_d > 0)
					ci_count += random_.nextInt(tci_d);
			}
			else if (useCityRatio_)
			{
				var total_size = mapUtil_.width_ * mapUtil_.height_;
				// Example 6000 cells with ratio 125 gives 48 cities.
				ci_count = total_size / cityRatioVal_;
			} 
			else if (useNumCitiesVal_)
			{
				ci_count = numCitiesVal_;
			}
			else
			{
				// Original determination
				var total_size = mapUtil_.width_ * mapUtil_.height_;
				// Example 100 by 60 without wrap: 6000 - 2 * (100 + 58) = 5684 inner cells; any
				// wrap flag uses 6000 - 200 = 5800.
				var top_set = total_size - (2 * (mapUtil_.width_ + (mapUtil_.height_ - 2)));
				if (mapUtil_.hwrap_ || mapUtil_.vwrap_)
				{
					top_set = total_size - 2 * mapUtil_.width_;
				}

				// Example: min(5684/50 = 113, 1500/15 = 100) = 100, muddled to 75 to 125. The next
				// line caps the count at max(6000/200, 200) = 200 and raises it to at least 10.
				ci_count = Math.Min(top_set / 50, land_total_ / 15);
				ci_count = muddle(ci_count, FMVALUE);
				ci_count = Math.Min(Math.Max(total_size / RESBASE, RESBASE), Math.Max(CITYSPECPERCENT, ci_count));

				logger_.info("W: " + wetness_ + " TL: " + ci_count 
				             + " FA: " + Math.Max(total_size / RESBASE, RESBASE)
				             + " FB:" + Math.Max(CITYSPECPERCENT, ci_count));

				// Very wet maps use a tenth of top_set as pretend land so the count does not
				// collapse: 5684/10 = 568 gives min(113, 37) = 37 before muddling and the same
				// clamps.
				if (wetness_ > 90)
				{
					var ft_top_size = top_set / CITYSPECPERCENT;
					logger_.info("Land: " + land_total_ + "   Eff Sz:" + top_set + " Fake:" + ft_top_size);

					var ft_tl = Math.Min(top_set / 50, ft_top_size / 15);

					ft_tl = muddle(ft_tl, FMVALUE);
					ft_tl = Math.Min(Math.Max(total_size / RESBASE, RESBASE), Math.Max(CITYSPECPERCENT, ft_tl));
					logger_.info("W: " + wetness_ + " TL: " + ft_tl 
					             + " FA: " + Math.Max(total_size / RESBASE, RESBASE)
					             + " FB:" + Math.Max(CITYSPECPERCENT, ft_tl));
					ci_count = ft_tl;
				}

			}

			// End Orig. Determination

			var ct = 0;
			var safety = 0;
			// The array is sized for the target count; ct counts filled entries and safety counts
			// rejected spots, ending the loop after 10000 rejections even if fewer cities were
			// placed.
			var city_units = new TempUnitStruct[ci_count];
			UnitQueryI pd = unitData_.getUnitInfo("CI");
			List<string> produceables = pd.produceables();
			while (ct < ci_count && safety < 10000)
			{
				int rsi_x;
				// On a non-wrapping axis cities avoid the outer rows and columns, which become E.
				if (mapUtil_.hwrap_)
					rsi_x = random_.nextInt(mapUtil_.width_);
				else rsi_x = random_.nextInt(mapUtil_.width_ - 2) + 1;

				int rsi_y;
				if (mapUtil_.vwrap_)
					rsi_y = random_.nextInt(mapUtil_.height_);
				else rsi_y = random_.nextInt(mapUtil_.height_ - 2) + 1;
				bool collide = true;

				// A spot on S or A is pushed along one direction chosen by nextInt(9), but only
				// when that direction has a positive x or y step.
				var ttc = mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_;
				// Shift

				if (ttc == "S" || ttc == "A")
				{
					// SWITCH
					int xy_dir = random_.nextInt(9);
					int xx_amt = CMapUtil.XDir(xy_dir);
					int yy_amt = CMapUtil.YDir(xy_dir);

					// Example 6000 cells: 5 * 9 + 1 = 46 moves. Water steps use up moves, E cells
					// are crossed without using any, and the first other cell stops the push; if
					// moves run out the city stays on water.
					int repeat_moves = 5 * (mapUtil_.width_ * mapUtil_.height_ / 625) + 1;

					// This is to avoid strange pattern shifting results
					if (xx_amt > 0 || yy_amt > 0)
					{
						while (repeat_moves > 0)
						{
							rsi_x += xx_amt;
							rsi_y += yy_amt;

							// Boundarys
							if (rsi_x < 0) rsi_x = mapUtil_.width_ - 1;
							if (rsi_y < 0) rsi_y = mapUtil_.height_ - 1;

							if (!(rsi_y < mapUtil_.height_)) rsi_y = 0;
							if (!(rsi_x < mapUtil_.width_)) rsi_x = 0;

							// Check for safety

							ttc = mapLocs_[mapUtil_.XY2MAP(rsi_x,rsi_y)].terrainType_;
							if (ttc == "S" || ttc == "A")
								repeat_moves -= 1;
							else if (ttc != "E")
							{
								break;
							}
						}
					}
				}

				// collide ends false when a city already placed sits on the spot or one of its
				// eight neighbours. The spot is then dropped and counts toward safety's 10000
				// limit.
				for (int drc = 0; !(drc > 8); drc++)
				{
					int yy = CMapUtil.YDir(drc);
					int xx = CMapUtil.XDir(drc);

					int srsi_x = rsi_x + xx;
					int srsi_y = rsi_y + yy;

					// Boundarys
					if (srsi_x < 0) srsi_x = mapUtil_.width_ - 1;
					if (srsi_y < 0) srsi_y = mapUtil_.height_ - 1;

					if (!(srsi_y < mapUtil_.height_)) srsi_y = 0;
					if (!(srsi_x < mapUtil_.width_)) srsi_x = 0;
				

					// Check for safety
					int i_cnt = 0;
					// Every earlier city is checked for each of the nine cells, so cities never
					// sit on or next to one another.
					while (i_cnt < ct)
					{
						if (city_units[i_cnt].lx_ == srsi_x && city_units[i_cnt].ly_ == srsi_y)
						{
							collide = false;
							break;
						}

						i_cnt += 1;
					}

					if (!collide)
					{
						break;
					}
				}

				if (!collide)
				{
					safety += 1;
					continue;
				}


				city_units[ct] = new TempUnitStruct();

				city_units[ct].utype_ = "CI";
				city_units[ct].lx_ = rsi_x;
				city_units[ct].ly_ = rsi_y;
				city_units[ct].owner_ = -1;
				city_units[ct].is_important_ = false;
				city_units[ct].is_capital_ = false;

				// Now - set the efficiencies
				int effmod = cityBaseEff_ * cityVarEff_ / 100;
				int effdel = 0;
				if (effmod > 0)
					effdel = random_.nextInt(effmod * 2) - effmod;

				int proddel = cityBaseEff_ + effdel;
				if (!(proddel > 0)) proddel = 1;
				city_units[ct].prod_eff_ = proddel;

				int speccheck = random_.nextInt(101);
				if (speccheck < citySpecPerc_)
				{
					// The specialisation is a random entry from what the city unit type can
					// produce.
					int specind = random_.nextInt(produceables.Count);
					string spec = produceables[specind];
					city_units[ct].spec_ = spec;
				}

				ct += 1;
			}

			var csv = new List<CityStruct>();
			// hack this for positioning
			for (int citol = 0; citol < ct; citol++)
			{
				// City cells become C before the land mass scan; IsLandType counts C as land, so
				// even a city left on water gets a mass id for RefineLandMasses.
				mapLocs_[mapUtil_.XY2MAP(city_units[citol].lx_,city_units[citol].ly_)].terrainType_ = "C";
				csv.Add(new CityStruct(citol, new CLoc(city_units[citol].lx_, city_units[citol].ly_), city_units[citol].prod_eff_));
			}

			if (distributor_ != null) distributor_.addMessage("Assigning Owners: Defining Land Masses");
			var land_masses = LandAndSeaMassSetupFromMap();

			if (distributor_ != null) distributor_.addMessage("Assigning Owners : Refining Land Masses");
			var refined_masses = RefineLandMasses(land_masses, csv);

			if (distributor_ != null) distributor_.addMessage("Assigning Owners : Positioning Units");
			// Owners, capitals and important flags are set on city_units before the first ct
			// entries are copied into cities_.
			PositionUnits(refined_masses, ct, city_units);
			if (distributor_ != null) distributor_.addMessage("Assigning Owners : Positioning Units Done");


			for (int ii = 0; ii < ct; ii++)
			{
				cities_.Add(city_units[ii]);
			}

		}

		int muddle(int value, int per)
		{
			// The factor is 100 - per plus two draws of nextInt(per + 1), so value 100 with per 25
			// ends between 75 and 125, middle values being likelier.
			return (value*(100 + random_.nextInt(per+1) +  random_.nextInt(per+1) - per))/100;

		}


		private List<LandMassStruct> RefineLandMasses
			(Dictionary<uint, LandMassStruct> land_masses, List<CityStruct> cities)
		{
			// With no player positions it returns null, and PositionUnits then returns at once.
			if (mparams_.numPositions_ == 0) return null;

			List<LandMassStruct> refined = new List<LandMassStruct>();

			// Adds city refs

			for (int vvx = 0; vvx < cities.Count; vvx++)
			{
				var city = cities[vvx];
				// Each city's mass id is read from the grid filled by LandAndSeaMassSetupFromMap,
				// which is why that scan must run first.
				uint lm_id = this.m_lm_opt[mapArrayValue(city.loc_)];
				land_masses[lm_id].AddCity(city);
			}

			// Adds all of the LMs which are not zero.
			foreach (var lm in land_masses.Values)
			{
				// Only masses holding at least one city are kept.
				if (lm.cities_.Count > 0)
					refined.Add(lm);
			}

			return refined;

		}

		private void PositionUnits(List<LandMassStruct> refined_masses, int current_cities, TempUnitStruct[] city_units)
		{
			if (refined_masses == null) return;

			// Starting city count per position; when none is given every position gets 1, which
			// means just a capital.
			int[] robot_starts = mparams_.numStartingCities_;
			if (robot_starts == null)
			{
				robot_starts = new int[mparams_.numPositions_];
				for (int ii = 0; ii < mparams_.numPositions_; ii++) robot_starts[ii] = 1;
			}

			// Groups masses by how many cities they hold, for example key 3 lists every mass with
			// exactly 3 cities.
			var counts = new Dictionary<int, List<LandMassStruct>>();

			foreach (LandMassStruct aLMass in refined_masses)
			{
				List<LandMassStruct> tmp;
				if (counts.ContainsKey(aLMass.cities_.Count))
					tmp = counts[aLMass.cities_.Count];
				else
				{
					tmp = new List<LandMassStruct>();
					counts.Add(aLMass.cities_.Count, tmp);
				}
				tmp.Add(aLMass);
			}

			int best_key = 0;
			logger_.info("Total cities: " + Convert.ToString(current_cities));
			List<int> best_keys = new List<int>();
			foreach (int key in counts.Keys)
			{
				logger_.info("LM with " + Convert.ToString(key) + " cities: " + counts[key].Count);
				// best_key becomes the largest city count shared by at least numPositions masses.
				// best_keys keeps every count that raised best_key during the scan, so the random
				// pick below may use a smaller one.
				if (counts[key].Count >= mparams_.numPositions_ && best_key < key)
				{
					best_keys.Add(key);
					best_key = key;
				}
			}

			logger_.info("Best Key is " + Convert.ToString(best_key));
			// No city count is shared by enough masses, so masses are ignored: each player gets a
			// random capital from all cities plus its nearest remaining cities.
			if (best_key < 1)
			{
				var cs = new List<CityStruct>();
				for (int cix = 0; cix < current_cities; cix++)
				{
					cs.Add(new CityStruct(cix,
						new CLoc(city_units[cix].lx_, city_units[cix].ly_), 100));
				}

				var players = new Dictionary<int, bool>();
				for (int cix = 0; cix < mparams_.numPositions_; cix++) players.Add(cix, true);

				while (players.Count > 0)
				{
					// Takes the r-th key of the remaining players and removes it, so every
					// position is served once in random order.
					var r_city = random_.nextInt(players.Count);
					int ply_count = 0;
					int actual_ply = -1;
					foreach (int i1 in players.Keys)
					{
						if (ply_count >= r_city)
						{
							actual_ply = i1;
							break;
						}
						ply_count += 1;
					}

					players.Remove(actual_ply);
					r_city = random_.nextInt(cs.Count);
					CityStruct who = cs[r_city];
					cs.RemoveAt(r_city);
					city_units[who.cid_].owner_ = actual_ply;
					// A capital is marked only when capitals are required, but always gets
					// efficiency 100 and spec CNUT.
					city_units[who.cid_].is_capital_ = mparams_.needCapitals_;
					city_units[who.cid_].prod_eff_ = 100;
					city_units[who.cid_].spec_ = "CNUT";
					// Each extra starting city is the remaining city nearest the capital by
					// getLocRange; the strict comparison keeps the first of equal ranges, and when
					// none remain the extra is skipped.
					for (int yyy = 1; yyy < robot_starts[actual_ply]; yyy++)
					{
						CityStruct close = null;
						int rr = Int32.MaxValue;
						int ci = -1;

						for (int ci1 = 0; ci1 < cs.Count; ci1++)
						{
							var rrange = mapUtil_.getLocRange(who.loc_, cs[ci1].loc_);
							if (rr > rrange)
							{
								rr = rrange;
								close = cs[ci1];
								ci = ci1;
							}

						}

						if (close == null)
						{
							continue;
						}

						cs.RemoveAt(ci);
						city_units[close.cid_].owner_ = actual_ply;
					}
				}
				// place important cities
				pickImportantCities(cs, city_units);
			}

			else
			{
				// Gets valid LMs.

				int z = random_.nextInt(best_keys.Count);
				// Picks one of the qualifying counts at random; that count is held by at least
				// numPositions masses, so each player can get a distinct mass with exactly that
				// many cities.
				best_key = best_keys[z];
				var ref_list = counts[best_key];
				logger_.info("List for random best key of " + Convert.ToString(best_key) +
				             " is " + Convert.ToString(ref_list.Count));
				// (Now) Get all cities not in all of the above
				var csv = new List<CityStruct>();
				// csv collects cities on masses outside ref_list. It is built before masses are
				// handed out, so cities on ref_list masses no player takes end up neither owned
				// nor in csv.
				for (int cix1 = 0; cix1 < current_cities; cix1++)
				{
					CityStruct tmp_cs1 = new CityStruct(cix1,
						new CLoc(city_units[cix1].lx_, city_units[cix1].ly_), 100);
					bool test = false;
					foreach (LandMassStruct aLMass in ref_list)
					{
						foreach (CityStruct dCity in aLMass.cities_)
						{
							if (dCity.cid_ == tmp_cs1.cid_)
							{
								test = true;
								break;
							}
						}

						if (test)
						{
							break;
						}
					}

					if (!test) csv.Add(tmp_cs1);
				}

				var players = new Dictionary<int, bool>();
				for (int cix2 = 0; cix2 < mparams_.numPositions_; cix2++) players.Add(cix2, true);

				while (players.Count > 0)
				{
					var r_ply = random_.nextInt(players.Count);
					int ply_count = 0;
					int actual_ply = -1;
					foreach (int b in players.Keys)
					{
						if (ply_count >= r_ply)
						{
							actual_ply = b;
							break;
						}

						ply_count += 1;
					}

					players.Remove(actual_ply);
					r_ply = random_.nextInt(ref_list.Count);


					var lx_mass = ref_list[r_ply];
					ref_list.RemoveAt(r_ply);
					// A copy, so removing the capital and extras leaves the mass's own city list
					// unchanged.
					var pl_list = new List<CityStruct>(lx_mass.cities_);
					r_ply = random_.nextInt(pl_list.Count);
					var capital = pl_list[r_ply];
					pl_list.RemoveAt(r_ply);

					city_units[capital.cid_].owner_ = actual_ply;
					city_units[capital.cid_].is_capital_ = mparams_.needCapitals_;
					city_units[capital.cid_].prod_eff_ = 100;
					city_units[capital.cid_].spec_ = "CNUT";

					// Extras come from the player's own mass nearest to the capital first; when
					// that is empty they come from csv, and the chosen city is removed from
					// whichever list supplied it.
					for (int acm = 1; acm < robot_starts[actual_ply]; acm++)
					{
						List<CityStruct> considered =
							(pl_list.Count > 0) ? pl_list : csv;
						CityStruct close = null;
						int rrange = int.MaxValue;
						int ci = -1;
						for (int acmx = 0; acmx < considered.Count; acmx++)
						{
							var rng_x = mapUtil_.getLocRange(capital.loc_, considered[acmx].loc_);
							if (rrange > rng_x)
							{
								rrange = rng_x;
								close = considered[acmx];
								ci = acmx;
							}
						}

						if (close == null)
						{
							continue;
						}

						considered.RemoveAt(ci);
						city_units[close.cid_].owner_ = actual_ply;
					}
				}
				// Cities left in csv are the candidates for important cities.
				pickImportantCities(csv, city_units);
			}
		}


		private void pickImportantCities(List<CityStruct> csv, TempUnitStruct[] city_units)
		{
			// When csv lacks enough cities but city_units is too short for important plus capital
			// cities, the first ct entries are marked regardless of owner.
			if (!mparams_.needImportant_ || mparams_.numImportant_ == 0) return;
			int ct = mparams_.numImportant_;

			if (!(csv.Count >= ct))
			{
				if (!(city_units.Length >= ct + (mparams_.needCapitals_ ?
				                            mparams_.numPositions_ : 0)))
				{
					int xc = 0;
					for (int cix = 0; cix < city_units.Length; cix++)
					{
						if (xc < ct) city_units[cix].is_important_ = true;
						xc += 1;
					}
					return;
				}

				// Otherwise random entries neither capital nor important are marked until ct reaches zero.
				while (ct > 0)
				{
					int bt = random_.nextInt(city_units.Length);
					if (!city_units[bt].is_capital_ && !city_units[bt].is_important_)
					{
						city_units[bt].is_important_ = true;
						ct--;
					}
				}
			}
			else
			{
				// Picks without replacement from csv, so each marked city is distinct and taken
				// only from the caller's leftover list.
				while (ct > 0)
				{
					var l_rs = random_.nextInt(csv.Count);
					var city = csv[l_rs];
					csv.RemoveAt(l_rs);
					city_units[city.cid_].is_important_ = true;
					ct -= 1;
				}
			}
		}

		private void prepMap()
		{
			if (distributor_ != null) distributor_.addMessage("Map Prep");
			// Every cell starts as S, so MakeMap's checks for plain land only match cells it has
			// painted.
			int ms = mapUtil_.width_ * mapUtil_.height_;
			for (int rx = 0; rx < ms; rx++)
				mapLocs_[rx].terrainType_ = "S";
			if (distributor_ != null) distributor_.addMessage("Map Prep Done");
		}

		Dictionary<uint, LandMassStruct> LandAndSeaMassSetupFromMap()
		{

			// Scans cells in row order and flood-fills each unvisited land cell over its eight
			// neighbours, giving all connected land one mass id in m_lm_opt and storing the mass
			// in m_land_masses. Visited non-land cells get SKIP_LM, and on non-wrapping edges the
			// outer rows and columns are skipped.
			var now = new CLoc(0, 0);

			int map_size = mapUtil_.width_ * mapUtil_.height_;
			m_lm_opt = new ushort[map_size];
			m_sm_opt = new ushort[map_size];

			int ldon = 0;

			if (distributor_ != null) distributor_.addMessage("Assigning Owners: Defining Land Masses "
				+ Convert.ToString((double)ldon / map_size));

			for (int rx = 0; rx < map_size; rx++)
			{
				m_lm_opt[rx] = NO_LM;
				m_sm_opt[rx] = NO_LM;
			}

			int scan_sea = LAND;


			// scan_sea starts at LAND (1), and the loop runs while it is below SEA (2).
			while (scan_sea < SEA)
			{
				logger_.info("Doing Sweep For : " + ((scan_sea == LAND) ? "LAND" : "SEA"));
				while (now.y < mapUtil_.height_)
				{
					if (!mapUtil_.vwrap_)
					{
						if (now.y == 0 || now.y == mapUtil_.height_ - 1)
						{
							now.y += 1;
							continue;
						}
					}
					while (now.x < mapUtil_.width_)
					{
						// Cells already labelled by an earlier fill are passed over, so each mass
						// is created once.
						int map_array_loc = mapArrayValue(now);
						if (scan_sea == LAND && m_lm_opt[map_array_loc] != NO_LM)
						{
							now.x += 1;
							continue;
						}

						if (!mapUtil_.hwrap_)
						{
							if (now.x == 0 || now.x == mapUtil_.width_ - 1)
							{
								now.x += 1;
								continue;
							}
						}

						string checking = mapLocs_[mapUtil_.XY2MAP(now.x,now.y)].terrainType_;
						if (checking == "B")
						{
							now.x += 1;
							continue;
						}

						if (scan_sea == LAND && !IsLandType(checking))
						{
							m_lm_opt[map_array_loc] = SKIP_LM;
							ldon += 1;
							now.x += 1;
							continue;
						}

						Queue<CLoc> fwds = new Queue<CLoc>();

						// A cell is labelled when queued, not when dequeued, so no cell enters the
						// queue twice.
						fwds.Enqueue(now);
						ldon += 1;
						LandMassStruct aMass = new LandMassStruct(scan_sea == LAND);
						m_lm_opt[map_array_loc] = (ushort)aMass.GetId();
						while (fwds.Count > 0)
						{
							var single = fwds.Dequeue();
							aMass.AddLand(single);

							for (int mdx = 0; mdx < 8; mdx++)
							{
								var tloc = mapUtil_.getLocationFromAdjustment(single, CMapUtil.XDir(mdx), CMapUtil.YDir(mdx));

								// Neighbours that getLocationFromAdjustment cannot map return null
								// and are skipped.
								if (tloc == null) continue;

								int tloc_arr = mapArrayValue(tloc);

								if (scan_sea == LAND)
								{
									if (m_lm_opt[tloc_arr] != NO_LM) continue;
								}
								else
								{
									continue;
								}

								string isld = mapLocs_[mapUtil_.XY2MAP(tloc.x,tloc.y)].terrainType_;
								if(scan_sea == LAND)
								{
									if(IsLandType(isld))
									{
										m_lm_opt[tloc_arr] = (ushort)aMass.GetId();
										fwds.Enqueue(tloc);
										ldon += 1;
									}
									else
									{
										m_lm_opt[tloc_arr] = SKIP_LM;
										ldon += 1;
									}
								}
							}

							// Progress is reported after every dequeued cell as the percentage of
							// cells labelled so far.
							if (distributor_ != null) distributor_.addMessage("Assigning Owners: Defining Land Masses "
								+ Convert.ToString(100 * ldon / map_size));
						}

						m_land_masses.Add(aMass);
						now.x += 1;
					}
					now.y += 1;
					now.x = 0;
				}

				scan_sea += 1;
				now.x = 0;
				now.y = 0;
			}

			var land = new Dictionary<uint, LandMassStruct>();
			foreach (LandMassStruct x in this.m_land_masses)
			{
				// Keyed by the same id stored in m_lm_opt, which RefineLandMasses uses to find
				// each city's mass.
				land.Add((uint)x.GetId(), x);
			}

			return land;

		}

		int mapArrayValue(CLoc L)
		{
			// Row-major index, matching the map_size-long arrays m_lm_opt and m_sm_opt.
			return L.x + L.y * mapUtil_.width_;
		}

		// ReSharper disable once InconsistentNaming
		bool IsWaterType(string tc)
		{
			return tc == "S" || tc == "A";
		}

		// ReSharper disable once InconsistentNaming
		bool IsLandType(string tc)
		{
			// C counts as land; otherwise anything but S, A, B and E does, so F, M, H, K, R, W, V
			// and P all join land masses.
			return (tc == "C" || (!IsWaterType(tc) && tc != "B" && tc != "E"));
		}

		// ReSharper disable once IdentifierTypo
		private ushort[] m_lm_opt = null;

		// ReSharper disable once IdentifierTypo
		private ushort[] m_sm_opt = null;

		// ReSharper disable once IdentifierTypo
		private readonly List<LandMassStruct> m_land_masses = new List<LandMassStruct>();
	}
}
