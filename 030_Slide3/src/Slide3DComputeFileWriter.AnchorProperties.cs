/*
 * Writes the statistics and anchor sections of a text compute file from the shared `project`,
 * `usedSolidMaterials` and `usedAnchors` fields through the `fw` writer. The statistics section
 * lists every random property of the used soils, the used anchors and the seismic load. The anchor
 * section writes one line per used anchor, named by its 1-based position in `usedAnchors`. It then
 * calls the per-soil tables for bond strength, pullout strength, coefficient of interaction,
 * friction factor and RSPile assignments in a fixed order. In those tables a soil is named by its
 * 1-based position in `usedSolidMaterials`, so both lists must stay in the same order for the
 * whole write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using LORRAVIA;
using System.Runtime.Remoting;

using static LORRAVIA.RFCStatsPropertyGetter;
using System.Runtime;

namespace Slide3
{
	public partial class Slide3DComputeFileWriter
	{
		/// <summary>
		/// Writes nothing unless there is at least one used soil, a used anchor or a seismic
		/// statistics property, and the project runs a sensitivity or a probabilistic analysis.
		/// Otherwise it writes the header, then one tab-indented line per distribution in the order
		/// soils, anchors, seismic load. A used soil with no active distribution still lets the
		/// header through, so the header can appear with no lines under it.
		/// </summary>
		void write_statistics()
		{
			SlideProject msp = project;
			if (!usedSolidMaterials.Any()
				&& !usedAnchors.Any()
				&& !RFCStatsPropertyGetter.GetAllStatsProperties(project.SeismicLoad, msp).Any())
				return;
			if (!msp.StatsSetting.is_sensitivity
				&& !msp.StatsSetting.is_probabilistic)
				return;

			fw.WriteLine("statistical properties:");
			// Uniform distributions are dropped only for probabilistic runs that use
			// response-surface sampling. Sensitivity-only runs and other sampling methods keep
			// them.
			bool do_response_surface = msp.StatsSetting.is_probabilistic && project.StatsSetting.sampling_method == StatisticsSettings.SamplingMethod.RESPONSE_SURFACE;

			foreach (var soil in usedSolidMaterials)
			{
				List<StatsDistribution> distributions =
					RFCStatsPropertyGetter.GetAllStatsProperties(soil, msp);

				// Soils defined by coefficient of variation get their shear strength factor
				// distribution appended, so it is written with the soil's other properties.
				if (soil.DefineByCOV)
					distributions.Add(soil.ShearStrengthFactor);

				foreach (var sp in distributions)
				{
					// STATISTICS_NONE marks a property that is not random, and such a property
					// gets no line.
					if (sp.dist == StatsDistribution.StatsDistributionType.STATISTICS_NONE)
						continue;
					if (do_response_surface && sp.dist == StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM)
						continue;
					// Each line carries both the soil number from GetSoilNumber and the soil's ID,
					// so a reader can match the property by either key.
					string info_str = string.Format("\tmatid: soil{0} prop: {1} dist: {2} mean: {3} stdv: {4} min: {5} max: {6} matguid: {7}",
						          GetSoilNumber(soil.ID), sp.prop_name, sp.dist.GetEnumFileLabel(), sp.mean, sp.stdv, sp.min, sp.max, soil.ID);
					fw.WriteLine(info_str);
				}
			}

			foreach (var data in usedAnchors)
			{
				// Anchor distributions get the same two filters as soils and are written with the
				// anchor number and the anchor ID.
				foreach (var sp in RFCStatsPropertyGetter.GetAllStatsProperties(data, msp))
				{
					if (sp.dist == StatsDistribution.StatsDistributionType.STATISTICS_NONE)
						continue;
					if (do_response_surface && sp.dist == StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM)
						continue;

					string info_str = string.Format("\tanchorid: anchor{0} prop: {1} dist: {2} mean: {3} stdv: {4} min: {5} max: {6} anchorguid: {7}",
						GetAnchorNumber(data.ID), sp.prop_name, sp.dist.GetEnumFileLabel(), sp.mean, sp.stdv, sp.min, sp.max, data.ID);
					fw.WriteLine(info_str);
				}
			}

			// The seismic load has the fixed id "seismic", with no number or ID after it.
			foreach (var sd in RFCStatsPropertyGetter.GetAllStatsProperties(project.SeismicLoad, msp))
			{
				if (sd.dist == StatsDistribution.StatsDistributionType.STATISTICS_NONE)
					continue;
				if (do_response_surface && sd.dist == StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM)
					continue;

				string info_str = string.Format("\tseismicid: seismic prop: {0} dist: {1} mean: {2} stdv: {3} min: {4} max: {5}",
							sd.prop_name, sd.dist.GetEnumFileLabel(), sd.mean, sd.stdv, sd.min, sd.max);
				fw.WriteLine(info_str);
			}
		}

		/// <summary>
		/// Returns before writing anything when no anchors are used, which also skips every
		/// per-soil table called at the end. Otherwise it writes a blank line, the header and one
		/// line per anchor, then the sub-tables.
		/// </summary>
		void write_anchor_props()
		{
			SlideProject msp = project;
			if (!usedAnchors.Any())
				return;

			fw.WriteLine("");
			fw.WriteLine("anchor types:");

			foreach (SlideBoltData data in usedAnchors)
			{
				// The name comes from the anchor's position in the list. For example, the third
				// used anchor starts its line with "\tanchor3 = ".
				int index = usedAnchors.IndexOf(data) + 1;
				string str_name = "anchor" + index + " = ";
				string message = "\t" + str_name;

				// This local function appends to the `message` of the current anchor. For one
				// failure mode it writes the mode, the capacity flag, the definition type and the
				// constant value, then num_points and one entry per function point numbered from
				// 0. With two points the tail reads "num_points: 2 point: 0 distance: … capacity:
				// … point: 1 …". Every token ends with a space.
				void FailureTypeSaving(SlideFailureType ft)
				{
					message += "failure_type: " + SlideUserDefinedBolt.eFailureTypeToString(ft.FailureType) + " ";
					message += "consider_capacity_type: " + (ft.ConsiderCapacityType ? "1" : "0") + " ";
					message += "def_type: " + ((int)ft.DefType).ToString() + " ";
					message += "constant_value: " + ft.ConstantValue.ToString() + " ";
					message += "num_points: " + ft.functionPoints.Count.ToString() + " ";
					int pnt_ix = 0;
					foreach (var p in ft.functionPoints)
					{
						message += "point: " + pnt_ix.ToString() + " distance: " + p.Distance.ToString() + " capacity: " + p.Capacity.ToString() + " ";
						++pnt_ix;
					}
				}

				// Each branch starts with a numeric type code: 1 end anchored, 2 grouted tieback,
				// 3 soil nail, 4 geotextile, 5 grouted tieback with friction, 6 micro pile, 7
				// RSPile, 8 user defined, 9 launched soil nail, 10 helical anchor. The "fa" flag
				// is inverted: it is "0" when ActiveApplication is true and "1" when it is false.
				switch (data.BoltType)
				{
					case BoltType.END_ANCHORED:
						{
							EndAnchoredBolt beab = data.GetBoltByType(BoltType.END_ANCHORED) as EndAnchoredBolt;
							message += "type: 1";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							message += " cap: " + beab.AnchorCapacity.ToString();
							message += " fo_flag: " + ((int)beab.ForceOrientation).ToString();
							break;
						}
					case BoltType.GEOTEXTILE:
						{
							GeoTextile baa = data.GetBoltByType(BoltType.GEOTEXTILE) as GeoTextile;
							message += "type: 4";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							// gg_override is 1 when the geotextile ignores other partial factors.
							message += " gg_override: " + (baa.IgnoreOtherPartialFactors ? "1" : "0");
							message += " ts: " + baa.TensileStrengthMax;
							message += " ts_min: " + baa.TensileStrengthMin;
							message += " aniso_model: " + ((int)baa.AnisoModel).ToString();
							message += " critical_angle: " + baa.CriticalAngle.ToString();
							message += " fo_flag: " + ((int)baa.ForceOrientation).ToString();
							message += " po_type: " + (baa.MaterialDependent ? "1" : "0");
							message += " po_adh: " + baa.Adhesion;
							message += " po_fric: " + baa.FrictionAngle;
							message += " cov_perc: " + baa.StripCoverage;
							// The geotextile line carries the scalar strength inputs for all shear
							// strength models. The per-soil values for the material-dependent
							// input types go into the separate tables written later.
							message += " ss_mod: " + ((int)baa.ShearStrengthModel).ToString();
							message += " zero_str_comp: " + (baa.ZeroStrengthInCompression ? "1" : "0");
							message += " ss_input: " + ((int)baa.ShearStrengthInputType).ToString();

							message += " coeff_interaction: " + baa.CoefficientOfInteraction;

							message += " friction_factor: " + baa.FrictionFactor;

							// The friction factor function type is written as its integer value,
							// followed by the top, reference-depth and reference-elevation values
							// it uses.
							message += " gg_ff_type: " + ((int)baa.FrictionFactorFunctionType);
							message += " gg_ff_top: " + baa.FrictionFactorAtTop;
							message += " gg_ff_depth: " + baa.FrictionFactorAtReferenceDepth;
							message += " gg_ff_ref_elev: " + baa.FrictionFactorReferenceElevation;
							message += " gg_ff_ref_depth: " + baa.FrictionFactorReferenceDepth;
							break;
						}
					case BoltType.MICRO_PILE:
						{
							MicroPile baa = data.GetBoltByType(BoltType.MICRO_PILE) as MicroPile;
							message += "type: 6";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							message += " mpss: " + baa.PileShearStrength;
							message += " mpforcedirection: " + ((int)baa.ForceDirection).ToString();
							break;
						}
					case BoltType.GROUTED_TIEBACK:
						{
							GroutedTieback beab = data.GetBoltByType(BoltType.GROUTED_TIEBACK) as GroutedTieback;
							message += "type: 2";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							message += " cap: " + beab.TensileCapacity.ToString();
							message += " pc: " + beab.PlateCapacity.ToString();
							message += " bst: " + (beab.MaterialDependent ? "1" : "0");
							message += " bs: " + beab.BondStrength.ToString();
							message += " bt: " + (beab.UsePercentOfLength ? "1" : "0");
							// The meaning of "bl" depends on "bt". With bt: 1, bl is
							// PercentOfLength. With bt: 0, bl is the absolute BondLength.
							message += " bl: " + (beab.UsePercentOfLength ? beab.PercentOfLength : beab.BondLength).ToString();
							message += " shear_cap_flag: " + (beab.UseShearCapacity ? "1" : "0");
							message += " shear_cap: " + beab.ShearCapacity.ToString();
							message += " comp_cap_flag: " + (beab.UseCompressionCapacity ? "1" : "0");
							message += " comp_cap: " + beab.CompressionCapacity.ToString();
							message += " fo_flag: " + ((int)beab.ForceOrientation).ToString();
							break;
						}
					case BoltType.GROUTED_TIEBACK_FRICTION:
						{
							GroutedTiebackWithFriction beab = data.GetBoltByType(BoltType.GROUTED_TIEBACK_FRICTION) as GroutedTiebackWithFriction;
							message += "type: 5";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							message += " cap: " + beab.TensileCapacity.ToString();
							message += " pc: " + beab.PlateCapacity.ToString();
							message += " po_type: " + (beab.MaterialDependent ? "1" : "0");
							message += " bt: " + (beab.UsePercentOfLength ? "1" : "0");
							// The same percent-or-length choice as for the plain grouted tieback.
							message += " bl: " + (beab.UsePercentOfLength ? beab.PercentOfLength : beab.BondLength).ToString();
							message += " po_adh: " + beab.Adhesion;
							message += " po_fric: " + beab.FrictionAngle;
							message += " g_diam: " + beab.GroutDiameter;
							message += " ss_mod: " + ((int)beab.ShearStrengthModel).ToString();
							message += " shear_cap_flag: " + (beab.UseShearCapacity ? "1" : "0");
							message += " shear_cap: " + beab.ShearCapacity.ToString();
							message += " comp_cap_flag: " + (beab.UseCompressionCapacity ? "1" : "0");
							message += " comp_cap: " + beab.CompressionCapacity.ToString();
							message += " fo_flag: " + ((int)beab.ForceOrientation).ToString();
							break;
						}
					case BoltType.SOIL_NAIL:
						{
							SoilNail beab = data.GetBoltByType(BoltType.SOIL_NAIL) as SoilNail;
							message += "type: 3";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							message += " cap: " + beab.TensileCapacity.ToString();
							message += " pc: " + beab.PlateCapacity.ToString();
							message += " bst: " + (beab.MaterialDependent ? "1" : "0");
							message += " bs: " + beab.BondStrength.ToString();
							message += " shear_cap_flag: " + (beab.UseShearCapacity ? "1" : "0");
							message += " shear_cap: " + beab.ShearCapacity.ToString();
							message += " comp_cap_flag: " + (beab.UseCompressionCapacity ? "1" : "0");
							message += " comp_cap: " + beab.CompressionCapacity.ToString();
							message += " fo_flag: " + ((int)beab.ForceOrientation).ToString();
							break;
						}
					case BoltType.RSPILE:
						{
							RSPileBolt rspb = data.GetBoltByType(BoltType.RSPILE) as RSPileBolt;
							// RSPile lines have no "fa" field. soil_type_disp is "0" when the
							// maximum soil displacement is used and "1" otherwise, which is the
							// opposite of the property's truth value.
							message += "type: 7";
							message += " soil_disp: " + rspb.MaximumSoilDisplacement.ToString();
							message += " soil_type_disp: " + (rspb.UseMaximumSoilDisplacement ? "0" : "1");
							message += " values_from: " + ((int)rspb.ValuesLocation).ToString();
							message += " rspile_version: " + rspb.RSPileFileVersion.ToString();
							message += " rspile_guid: " + rspb.RSPileSelectedPileID;
							message += " use_batter: " + (rspb.ApplyBatter ? "1" : "0");
							// The analysis mode is written as its file label, not as an integer
							// like the other enum fields.
							message += " analysis_mode: " + EnumViewConverter.GetEnumFileLabel(rspb.AnalysisMode);
							message += " rspile_filename: " + rspb.RSPileFileName;
							break;
						}
					case BoltType.USER_DEFINED:
						{
							SlideUserDefinedBolt udb = data.GetBoltByType(BoltType.USER_DEFINED) as SlideUserDefinedBolt;
							// User-defined anchors add a trailing space after each token. They
							// also write the anchor ID, then the five failure modes in the fixed
							// order tensile, pullout, stripping, shear, compression.
							message += "type: 8 ";
							message += "fa: " + (data.ActiveApplication ? "0" : "1") + " ";
							message += "bolt_id: " + data.ID + " ";
							FailureTypeSaving(udb.Tensile);
							FailureTypeSaving(udb.Pullout);
							FailureTypeSaving(udb.Stripping);
							FailureTypeSaving(udb.Shear);
							FailureTypeSaving(udb.Compression);
							break;
						}
					case BoltType.LAUNCHED_SOIL_NAIL:
						{
							LaunchedSoilNailBolt lsn = data.GetBoltByType(BoltType.LAUNCHED_SOIL_NAIL) as LaunchedSoilNailBolt;
							message += "type: 9";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							message += " inner_bar_diam: " + lsn.InnerBarDiameter.ToString();
							message += " outer_tube_inside_diam: " + lsn.OuterTubeInsideDiameter.ToString();
							message += " outer_tube_outside_diam: " + lsn.OuterTubeOutsideDiameter.ToString();
							message += " inner_yield_stress: " + lsn.InnerBarYieldStress.ToString();
							message += " outer_yield_stress: " + lsn.OuterTubeYieldStress.ToString();
							message += " bond_strength: " + lsn.BondStrength.ToString();
							message += " resistance_type: " + ((int)lsn.ResistanceType).ToString();
							break;
						}
					case BoltType.HELICAL_ANCHOR:
						{
							HelicalAnchorBolt beab = data.GetBoltByType(BoltType.HELICAL_ANCHOR) as HelicalAnchorBolt;
							message += "type: 10";
							message += " fa: " + (data.ActiveApplication ? "0" : "1");
							message += " fo_flag: " + ((int)beab.ForceOrientation).ToString();
							message += " cap: " + beab.TensileCapacity.ToString();
							message += " ha_shafttype: " + ((int)beab.ShaftType).ToString();
							// A single shaft dimension is written: the diameter for round shafts
							// and the width for any other shaft type.
							message += " ha_shaftdim: " + (beab.ShaftType == eHelicalShaftType.SHAFT_TYPE_ROUND ? beab.ShaftDiameter : beab.ShaftWidth).ToString();
							message += " shear_cap_flag: " + (beab.UseShearCapacity ? "1" : "0");
							message += " shear_cap: " + beab.ShearCapacity.ToString();
							message += " comp_cap_flag: " + (beab.UseCompressionCapacity ? "1" : "0");
							message += " comp_cap: " + beab.CompressionCapacity.ToString();
							message += " pc: " + beab.HeadAssemblyCapacity.ToString();
							message += " po_type: " + (beab.MaterialDependent ? "1" : "0");
							message += " ha_num_plates: " + beab.NumberOfHelices.ToString();
							message += " ha_averagediameter: " + beab.HelixDiameter.ToString();
							message += " ha_spacing: " + beab.HelixSpacing.ToString();
							break;
						}
					default:
						{
							// Unknown bolt types still get a line with the anchor name, so the
							// line count stays equal to the anchor count.
							message += "unhandled material";
							break;
						}
				}

				fw.WriteLine(message);
			}
			// A blank line ends the anchor types block. The sub-tables follow in this order, and
			// each one decides on its own whether to write.
			fw.WriteLine();
			write_bond_strengths();
			write_pullout_strengths();
			write_coefficient_interactions();
			write_friction_factors();
			write_rspile_material_assignments();
		}

		/// <summary>
		/// Runs only if at least one anchor reports a material-dependent strength when asked with
		/// true. It then lists only grouted tiebacks and soil nails. Each of those gets an
		/// "anchorN:" line even when none of its entries is written. Other types get no line, so
		/// numbers can skip: with a geotextile first and a soil nail second, only "anchor2:"
		/// appears.
		/// </summary>
		void write_bond_strengths()
		{
			SlideProject msp = project;
			if (!usedAnchors.Any()) return;

			bool shouldWrite = false;
			foreach (var anchor in usedAnchors)
				shouldWrite |= anchor.IsMaterialDependentPulloutStrength(true);

			if (!shouldWrite)
				return;

			fw.WriteLine("bond strengths:");
			foreach (var anchor in usedAnchors)
			{
				int index = usedAnchors.IndexOf(anchor) + 1;
				string str_name = "anchor" + index + ":";
				string message = "\t" + str_name;

				switch (anchor.BoltType)
				{
					case BoltType.GROUTED_TIEBACK:
					case BoltType.SOIL_NAIL:
						fw.WriteLine(message);
						foreach (var aps in anchor.anchor_pullout_strengths)
						{
							// Entries whose soil is not in the used list, or is the excavated
							// material, are skipped. For example, a bond strength of 50 for the
							// second used soil is written as "\t\tsoil2 = 50".
							MaterialData soil = usedSolidMaterials.Find(soil => soil.ID == aps.soilID);
							if (soil != null)
								if (soil != project.ExcavatedMaterialOb())
								{
									int ind = usedSolidMaterials.IndexOf(soil);
									if (ind >= 0)
									{
										message = "\t\tsoil" + (ind + 1).ToString();
										message += " = " + aps.bond_strength.ToString();
										fw.WriteLine(message);
									}
								}
						}
						break;
				}
			}
			fw.WriteLine();
		}

		/// <summary>
		/// Runs only if at least one anchor reports a material-dependent strength when asked with
		/// false. Grouted tieback with friction and helical anchors are always listed. Geotextiles
		/// are listed only when their shear strength input is friction angle and cohesion.
		/// </summary>
		void write_pullout_strengths()
		{
			SlideProject msp = project;
			if (!usedAnchors.Any()) return;

			bool shouldWrite = false;
			foreach (var anchor in usedAnchors)
				shouldWrite |= anchor.IsMaterialDependentPulloutStrength(false);

			if (!shouldWrite)
				return;

			fw.WriteLine("pullout strengths:");
			foreach (var anchor in usedAnchors)
			{
				int index = usedAnchors.IndexOf(anchor) + 1;
				string str_name = "anchor" + index + ":";
				string message = "\t" + str_name;

				switch (anchor.BoltType)
				{
					case BoltType.GEOTEXTILE:
						if (anchor.GetGeoTextile.ShearStrengthInputType
							== GeosyntheticShearStrengthInputType.FRICTION_ANGLE_AND_COHESION)
						{
							fw.WriteLine(message);
							foreach (var aps in anchor.anchor_pullout_strengths)
							{
								MaterialData soil = usedSolidMaterials.Find(soil => soil.ID == aps.soilID);
								if (soil != null)
									if (soil != project.ExcavatedMaterialOb())
									{
										int ind = usedSolidMaterials.IndexOf(soil);
										if (ind >= 0)
										{
											message = "\t\tsoil" + (ind + 1).ToString();
											// Each row holds two values separated by a space:
											// adhesion, then friction angle.
											message += " = " + aps.adhesion.ToString()
													+ " " + aps.friction_angle.ToString();
											fw.WriteLine(message);
										}
									}
							}
						}
						break;

					// These two types are listed with the same per-soil filtering as geotextiles,
					// but with no input-type check.
					case BoltType.GROUTED_TIEBACK_FRICTION:
					case BoltType.HELICAL_ANCHOR:
						fw.WriteLine(message);
						foreach (var aps in anchor.anchor_pullout_strengths)
						{
							MaterialData soil = usedSolidMaterials.Find(soil => soil.ID == aps.soilID);
							if (soil != null)
								if (soil != project.ExcavatedMaterialOb())
								{
									int ind = usedSolidMaterials.IndexOf(soil);
									if (ind >= 0)
									{
										message = "\t\tsoil" + (ind + 1).ToString();
										message += " = " + aps.adhesion.ToString()
												+ " " + aps.friction_angle.ToString();
										fw.WriteLine(message);
									}
								}
						}
						break;
				}
			}
			fw.WriteLine();
		}

		/// <summary>
		/// Uses the same gate as the pullout table, but lists only geotextiles whose shear strength
		/// input is coefficient of interaction. If the gate passes and no geotextile qualifies,
		/// only the header and a blank line are written.
		/// </summary>
		void write_coefficient_interactions()
		{
			SlideProject msp = project;
			if (!usedAnchors.Any()) return;

			bool shouldWrite = false;
			foreach (var anchor in usedAnchors)
				shouldWrite |= anchor.IsMaterialDependentPulloutStrength(false);

			if (!shouldWrite)
				return;

			fw.WriteLine("coefficient interaction:");
			foreach (var anchor in usedAnchors)
			{
				int index = usedAnchors.IndexOf(anchor) + 1;
				string str_name = "anchor" + index + ":";
				string message = "\t" + str_name;

				switch (anchor.BoltType)
				{
					case BoltType.GEOTEXTILE:
						if (anchor.GetGeoTextile.ShearStrengthInputType
							== GeosyntheticShearStrengthInputType.COEFFICIENT_OF_INTERATION)
						{
							fw.WriteLine(message);
							foreach (var aps in anchor.anchor_pullout_strengths)
							{
								MaterialData soil = usedSolidMaterials.Find(soil => soil.ID == aps.soilID);
								if (soil != null)
									if (soil != project.ExcavatedMaterialOb())
									{
										int ind = usedSolidMaterials.IndexOf(soil);
										if (ind >= 0)
										{
											message = "\t\tsoil" + (ind + 1).ToString();
											// One value per soil row. For example, "\t\tsoil1 =
											// 0.8" for the first used soil.
											message += " = " + aps.coefficient_of_interaction ;
											fw.WriteLine(message);
										}
									}
							}
						}
						break;
				}
			}
			fw.WriteLine();
		}

		/// <summary>
		/// Uses the same gate again and lists only geotextiles whose shear strength input is
		/// friction factor. Rows take the form "\t\tsoilN = factor".
		/// </summary>
		void write_friction_factors()
		{
			SlideProject msp = project;
			if (!usedAnchors.Any()) return;

			bool shouldWrite = false;
			foreach (var anchor in usedAnchors)
				shouldWrite |= anchor.IsMaterialDependentPulloutStrength(false);

			if (!shouldWrite)
				return;

			fw.WriteLine("friction factor:");
			foreach (var anchor in usedAnchors)
			{
				int index = usedAnchors.IndexOf(anchor) + 1;
				string str_name = "anchor" + index + ":";
				string message = "\t" + str_name;

				switch (anchor.BoltType)
				{
					case BoltType.GEOTEXTILE:
						if (anchor.GetGeoTextile.ShearStrengthInputType
							== GeosyntheticShearStrengthInputType.FRICTION_FACTOR)
						{
							fw.WriteLine(message);
							foreach (var aps in anchor.anchor_pullout_strengths)
							{
								MaterialData soil = usedSolidMaterials.Find(soil => soil.ID == aps.soilID);
								if (soil != null)
									if (soil != project.ExcavatedMaterialOb())
									{
										int ind = usedSolidMaterials.IndexOf(soil);
										if (ind >= 0)
										{
											message = "\t\tsoil" + (ind + 1).ToString();
											message += " = " + aps.friction_factor;
											fw.WriteLine(message);
										}
									}
							}
						}
						break;
				}
			}
			fw.WriteLine();
		}

		/// <summary>
		/// Lists every used anchor, not just RSPile anchors, in list order. Each anchor gets a
		/// num_mat_assign line so a reader can step through the anchors by position. Non-RSPile
		/// anchors get a count of 0 and no assignment lines.
		/// </summary>
		void write_rspile_material_assignments()
		{
			if (!usedAnchors.Any()) return;

			int anchor_count = usedAnchors.Count;

			if (anchor_count == 0)
				return;

			fw.WriteLine("anchor rspile assignments:");
			fw.WriteLine(string.Format("num_anchors: {0}", anchor_count));

			foreach (var anchor in usedAnchors)
			{
				// The count stays 0 unless the anchor is an RSPile bolt, which keeps GetRSPileBolt
				// from being read for other types in the loop below.
				int material_assignment_count = 0;

				if (anchor.BoltType == BoltType.RSPILE)
					material_assignment_count = anchor.GetRSPileBolt.RSPileMaterialAssignments.Count;

				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("\tnum_mat_assign: {0}", material_assignment_count);
				fw.WriteLine(sb.ToString());

				for (int i = 0; i < material_assignment_count; i++)
				{
					sb.Clear();
					// Each assignment is written on its own tab-indented line using its string
					// form.
					sb.AppendFormat("\t{0}", anchor.GetRSPileBolt.RSPileMaterialAssignments[i]);
					fw.WriteLine(sb.ToString());
				}
			}
			// A blank line closes the table, as it does for the other anchor sub-tables.
			fw.WriteLine();
		}
	}
}
