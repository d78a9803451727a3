/*
 * Finds the island polygons inside a closed polygon and works out its net area. IslandData's curve
 * constructor checks the curve and reads its record fields. It then offsets the outline and
 * selects the polygons inside it. Each candidate is sorted with Islands.IsIslandOf into identical,
 * island or excluded lists, nested islands are pruned with Islands.RemoveNested, and the remaining
 * island areas are subtracted. The ReadIslands flag is cached in a static field that is loaded
 * from a product settings key when the type is first used and written back by its setter.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using braraVia.Common;
using braraVia.AutoCAD;
using braraVia.StadtCAD;

namespace braraVia.Analyse
{
	public static class Islands
	{
		/// <summary>
		/// Read once, when the class is first used. Later changes to the stored setting are only
		/// seen if they go through ReadIslandsSet.
		/// </summary>
		private static int _ReadIslands = ReadIslandsGet();

		public static Boolean ReadIslands
		{
			get { return _ReadIslands == 1; }
			set { ReadIslandsSet(value); }
		}
		/// <summary>
		/// Returns 0 when the value is missing or is not stored as a 32-bit integer, so ReadIslands
		/// then reads false.
		/// </summary>
		public static int ReadIslandsGet()
		{
			int ret = 0;
			Object o = ScProduct.ScSubKeyValueGet(@"\ScAnalysis", @"ScStatisticAnalyseIslands");
			if (o != null) if (o.GetType() == typeof(Int32)) ret = System.Convert.ToInt32(o);
			return ret;
		}
		/// <summary>
		/// Stores 1 or 0 and updates the cache, so the getter matches without reading the setting
		/// again.
		/// </summary>
		public static int ReadIslandsSet(Boolean doRead)
		{
			int ret = doRead ? 1 : 0;
			ScProduct.ScSubKeyValueSet(@"\ScAnalysis", @"ScStatisticAnalyseIslands", ret);
			_ReadIslands = ret;
			return ret;
		}

		public static IslandData Get(Curve oCurve)
		{
			return new IslandData(oCurve);
		}
		/// <summary>
		/// Builds a full IslandData, including the editor selection, only to return AreaGeometry
		/// minus AreaIslands.
		/// </summary>
		public static double GetArea(Curve oCurve)
		{
			IslandData oIslandData = new IslandData(oCurve);
			return oIslandData.Area;
		}
		
		/// <summary>
		/// Classifies a candidate curve against a reference polygon given by its profile, code,
		/// area and island type. Returns -2 for a null curve and 0 when the candidate is at least
		/// as large. Returns -1 when the candidate's record lookup fails, FLAECHE is "1" or its
		/// type is not handled, and 1 to 4 otherwise. The IslandData constructor treats 0 as
		/// identical, 2 as an island and 3 or more as an island that is also excluded, and ignores
		/// 1 and -1.
		/// </summary>
		public static Int32 IsIslandOf(String strThisProf, String strThisCode, Double reaThisArea, Int32 intThisIslandType, Curve oCurve)
		{
			if(oCurve == null)
				return -2;
			// Example: a reference area of 12.00004 and a candidate area of 12.0 both round to
			// 12.0, so the candidate counts as identical (0).
			if (Math.Round(reaThisArea, 4) <= Math.Round(oCurve.Area, 4))
				return 0;
			Int32 ret = -1;
			String strCurVarChannelProf = ScObj.GetScProf(oCurve);
			String strCurVarChannelCode = ScObj.GetScCode(oCurve);
			// Only null falls back to the active profile; an empty profile skips the record lookup
			// and leaves -1.
			if (strCurVarChannelProf == null)
				strCurVarChannelProf = ObjectProfiles.ActiveProfileID;
			if (strCurVarChannelProf != null && strCurVarChannelProf != "" && strCurVarChannelCode != null && strCurVarChannelCode != "")
			{
				DataRecord rsCurVarChannel = ObjectManager.FieldsGet(strCurVarChannelProf, strCurVarChannelCode, "INSEL_KENN", "FLAECHE");
				// Exactly two fields must come back, and curves whose FLAECHE is "1" are never
				// classified.
				if (rsCurVarChannel != null && rsCurVarChannel.Count == 2 && rsCurVarChannel.ContainsKey("FLAECHE") && rsCurVarChannel["FLAECHE"] != null && rsCurVarChannel["FLAECHE"].ToString() != "1")
				{
					Int32 CurVarIslandType = ScObj.GetOvlType(oCurve);
					// For reference type 1, candidate type 0 gives 2, type 1 gives 1 and type 2
					// gives 3. Type 3 gives 3 only when profile and code match, and any other type
					// keeps -1.
					if (intThisIslandType == 1)
					switch(CurVarIslandType)
					{
						case 0:
							ret = 2;
							break;
						case 1:
							ret = 1;
							break;
						case 2:
							ret = 3;
							break;
						case 3:
							if (strThisProf == strCurVarChannelProf && strThisCode == strCurVarChannelCode)
								ret = 3;
							else
								ret = 1;
							break;
					}
					else
						if (strThisProf == strCurVarChannelProf && strThisCode == strCurVarChannelCode)
						{
							// For other reference types, a candidate with the same profile and
							// code gives 4, except that reference type 0 with candidate type 1
							// gives 1.
							if (intThisIslandType == 0 && CurVarIslandType == 1)
								ret = 1;
							else
								ret = 4;
						}
						else
						{
							// With a different profile or code, candidate type 2 gives 3 and every
							// other type gives 1.
							switch (CurVarIslandType)
							{
								case 1:
									ret = 1;
									break;
								case 2:
									ret = 3;
									break;
								default:
									ret = 1;
									break;
							}
						}
				}
			}
			return ret;
		}
		/// <summary>
		/// Keeps only curves not enclosed by a larger one, working from the largest down. Any
		/// remaining curve whose points Points.Contains finds inside the current outer is dropped,
		/// and the largest survivor becomes the next outer. Example: for areas 50, 20 and 5, where
		/// the 5 lies inside the 50, the result is 50 and 20. GetObject needs an active
		/// transaction.
		/// </summary>
		public static ObjectIdCollection RemoveNested(ObjectIdCollection lstIslands)
		{
			if (lstIslands.Count > 1)
			{
				ObjectIdCollection lstOuter = new ObjectIdCollection();
				List<Curve> lstObjects = new List<Curve>();
				foreach (ObjectId oId in lstIslands)
					lstObjects.Add(oId.GetObject(OpenMode.ForRead) as Curve);
				// Sorted by descending area, because a curve can only enclose smaller ones.
				lstObjects.Sort(
						delegate(Curve o1, Curve o2)
						{
							return -o1.Area.CompareTo(o2.Area);
						}
				);

				Curve oOuter = lstObjects[0];
				lstOuter.Add(oOuter.ObjectId);
				lstObjects.Remove(oOuter);
				while (lstObjects.Count > 0)
				{
					Point3dCollection octOuter = Pline.GetPoints(oOuter, 1);
					Curve[] octInner = lstObjects.ToArray();
					foreach (Curve oInner in octInner)
						if (Points.Contains(octOuter, Pline.GetPoints(oInner, 1)))
						{
							lstObjects.Remove(oInner);
							// Dropped curves and superseded outers are disposed here, since only
							// their ids are returned.
							oInner.Dispose();
						}
					if (lstObjects.Count > 0)
					{
						oOuter.Dispose();
						oOuter = null;
						oOuter = lstObjects[0];
						lstObjects.Remove(oOuter);
						lstOuter.Add(oOuter.ObjectId);
					}
				}
				if (oOuter != null)
				{
					oOuter.Dispose();
					oOuter = null;
				}
				return lstOuter;

			}
			// With zero or one id, the same input collection is returned unchanged.
			return lstIslands;
		}
	}

	public class IslandData
	{
		 private Double _AreaGeometry = 0;
		 private Double _AreaIslands = 0;
		 private String _Code = null;
		 private String _Profile = null;
		 private Int32 _IslandType = 0;
		 /// <summary>
		 /// These three stay null unless the curve passes every check up to the record lookup.
		 /// </summary>
		 private ObjectIdCollection _Islands = null;
		 private ObjectIdCollection _Identic = null;
		 private ObjectIdCollection _Exclude = null;
		 /// <summary>
		 /// ValidTopology means closed with a positive area. ValidData also requires the record
		 /// fields and an offset that did not throw.
		 /// </summary>
		 private Boolean _ValidData = false;
		 private Boolean _ValidTopology = false;
		 
		// public Properties
		 public Double AreaIslands { get { return _AreaIslands; } }
		 public Double AreaGeometry { get { return _AreaGeometry; } }
		 public Double Area { get { return AreaGeometry - AreaIslands; } }
		 public Int32 IslandType { get { return _IslandType; } }
		 public ObjectIdCollection Islands { get { return _Islands; } }
		 public ObjectIdCollection Identic { get { return _Identic; } }
		 public ObjectIdCollection Exclude { get { return _Exclude; } }
		 public Boolean ValidData { get { return _ValidData; } }
		 public Boolean ValidTopology { get { return _ValidTopology; } }

		public IslandData(Curve oCurve)
		{
			if (oCurve != null)
			{
				if(oCurve.Closed)
				{
					_AreaGeometry = oCurve.Area;
					if (_AreaGeometry > 0)
					{
						_ValidTopology = true;
						_Profile = ScObj.GetScProf(oCurve);
						_Code = ScObj.GetScCode(oCurve);
						if (_Profile == null || _Profile == "")
							_Profile = ObjectProfiles.ActiveProfileID;
						if (_Profile != null && _Profile != "" && _Code != null && _Code != "")
						{
							DataRecord rsOCurve = ObjectManager.FieldsGet(_Profile, _Code, "INSEL_KENN", "FLAECHE");
							if (rsOCurve != null && rsOCurve.Count == 2 && rsOCurve.ContainsKey("FLAECHE") && rsOCurve["FLAECHE"] != null && rsOCurve["FLAECHE"].ToString() != "1")
							{
								_Islands = new ObjectIdCollection();
								_Exclude = new ObjectIdCollection();
								_Identic = new ObjectIdCollection();
								_IslandType = braraVia.Common.Convert.ToInt(rsOCurve["INSEL_KENN"]);
								_ValidData = true;
								DBObject oPline = null;
								try
								{
									// Offset by 0.05, with the sign flipped by winding so both
									// windings offset to the same side. If this throws, ValidData
									// is cleared and no polygon is built, so no islands are found
									// and AreaIslands stays 0.
									DBObjectCollection lstOffset = oCurve.GetOffsetCurves(Pline.IsClockwise(oCurve) ? -0.05 : 0.05);
									if (lstOffset.Count > 0)
										oPline = lstOffset[0];
									lstOffset.Dispose();
									lstOffset = null;
								}
								catch (Exception e1)
								{
									_ValidData = false;
									Docs.CurrentEd.WriteMessage("\n" + e1.Message + "\n");
								}

								Point3dCollection lstPoly = null;
								if (oPline != null)
									if (oPline.IsReadEnabled)
									{
										// Made visible because window-polygon selection in the
										// editor only finds objects on screen.
										lstPoly = Pline.GetPoints(oPline as Curve, 3);
										View.EnsureVisible(oPline as Entity);
										oPline.Dispose();
										oPline = null;
									}


								PromptSelectionResult acSSPrompt = null;
								if (lstPoly != null)
								{
									// Selection errors are swallowed, which leaves the result with
									// no islands.
									try
									{
										// nachsehen, welche Objekte innerhalb dieser Kontur liegen
										acSSPrompt = Docs.CurrentEd.SelectWindowPolygon(lstPoly, new SelectionFilter(Filter.AllScPolygonsOfModelspace));
									}
									catch
									{
									}
								}
								if (acSSPrompt != null)
									if (acSSPrompt.Status == PromptStatus.OK && acSSPrompt.Value.Count > 0)
									{
										PolygonAreaCollections hashAreas = new PolygonAreaCollections();
										_AreaIslands = 0.0;
										foreach (ObjectId oId in acSSPrompt.Value.GetObjectIds())
										{
											// The reference curve itself can be selected, so it is
											// skipped.
											if (oId != oCurve.ObjectId)
											{
												Curve oChannel = oId.GetObject(OpenMode.ForRead) as Curve;
												if (oChannel != null)
												{
													// Results: 0 goes to Identic, 2 to Islands, and 3 or
													// more to Islands and Exclude; 1 and -1 are dropped.
													Int32 flgresult = Analyse.Islands.IsIslandOf(_Profile, _Code, _AreaGeometry, _IslandType, oChannel);
													if (flgresult == 0)
														_Identic.Add(oId);
													else if (flgresult >= 3)
													{
														_Islands.Add(oId);
														_Exclude.Add(oId);
														// Areas are recorded before pruning so the sum after
														// RemoveNested can look up the survivors.
														hashAreas.Add(oId, oChannel.Area);
													}
													else if (flgresult > 1)
													{
														_Islands.Add(oId);
														hashAreas.Add(oId, oChannel.Area);
													}
												}
												oChannel.Dispose();
												oChannel = null;
											}
										}
										// Pruning keeps an island inside another island from being
										// subtracted twice. Example: an outer of 100 with an
										// island of 20 that holds one of 5 gives AreaIslands 20
										// and Area 80.
										if (_Islands.Count > 1)
											_Islands = Analyse.Islands.RemoveNested(_Islands);
										if (_Islands.Count > 0)
										{
											if (_Islands.Count == 1)
												Docs.CurrentEd.WriteMessage("\n" + "Eine Insel gefunden" + "\n");
											else if (_Islands.Count > 1)
												Docs.CurrentEd.WriteMessage("\n" + _Islands.Count.ToString() + " Inseln gefunden" + "\n");
											foreach (ObjectId oId in _Islands)
												_AreaIslands += hashAreas[oId];
										}
									}
								if (acSSPrompt != null)
								acSSPrompt = null;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Area-only result: both validity flags are false and there are no id collections.
		/// </summary>
		public IslandData(Double AreaOuter, Double AreaInner)
		{
			_AreaGeometry = AreaOuter;
			_AreaIslands = AreaInner;
			_Code = null;
			_Profile = null;
			_IslandType = 0;
			_Islands = null;
			_Identic = null;
			_Exclude = null;
			_ValidTopology = false;
			_ValidData = false;
		}
		/// <summary>
		/// Sets every field as given; the collections are stored as references, not copied.
		/// </summary>
		public IslandData(
			Double nAreaGeometry,
			Double nAreaIslands,
			String sCode,
			String sProfile,
			Int32 nIslandType,
			ObjectIdCollection oIslands,
			ObjectIdCollection oIdentic,
			ObjectIdCollection oExclude,
			Boolean lValidData,
			Boolean lValidTopology
			)
		{
			_AreaGeometry = nAreaGeometry;
			_AreaIslands = nAreaIslands;
			_Code = sCode;
			_Profile = sProfile;
			_IslandType = nIslandType;
			_Islands = oIslands;
			_Identic = oIdentic;
			_Exclude = oExclude;
			_ValidTopology = lValidTopology;
			_ValidData = lValidData;
		}
	}
}
