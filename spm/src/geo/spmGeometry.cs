/*
 * Builds renderable triangle meshes from a numbered element database: each element is turned into
 * a Csg solid, moved by a chain of shift and rotate actions, and then either merged into one body
 * or returned one by one. CompileItemsForRender drives the whole path. It reads each element's
 * type and parameter slices through spmDBManager and builds a solid keyed by the element index. It
 * then asks GetReverseMSActionsChain for that element's placement actions, folds them into one
 * matrix and applies it. Finally it either calls DoOperation to union and subtract along the
 * element tree, or converts every solid separately with GetPolygons. The remaining private helpers
 * build or rotate DTO polygon lists directly, without the Csg library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using obdera.spm.db;
using obdera.spm.stl;
using System.IO;
using Csg;
using obdera.spm.DTO;
using Polygon = obdera.spm.DTO.Polygon;
using Vertex = obdera.spm.DTO.Vertex;

namespace obdera.spm.geo
{
    /// <summary>
    /// Holds no geometry between calls; each CompileItemsForRender call builds its own solid
    /// dictionary, so one instance can be reused across databases.
    /// </summary>
    public class spmGeometry
    {
        /// <summary>
        /// Receives some messages directly and every SayInfo and SayError message, tagged with this
        /// class's type.
        /// </summary>
        private obdera.tools.LogMessagesManager _log;
        public spmGeometry()
        {
            _log = new tools.LogMessagesManager(typeof(spmGeometry));
        }

        public Solid GetSolid(spmDB db, int id)
        {
            Solid solid = new Solid();
            return solid;
        }

        /// <summary>
        /// Element i (from 1 to the largest NRAN index) maps through NRAN to a type row n. The type
        /// row's STPRAN slice gives the parameter names in IDEN, and the element's STPAR slice
        /// (count, start) gives the matching values in PAR or ZPAR. Parameter k is therefore named
        /// IDEN[STPRAN[n][1]+k] and valued PAR[STPAR[i][1]+k]. TIP selects the builder: "3" for an
        /// STL file or a triangle body, "1" for a ZY contour, "0" for a named primitive. Each
        /// branch adds at most one solid under key i, so keys never collide; elements of any other
        /// TIP are skipped.
        /// </summary>
        public DTOforRender CompileItemsForRender(spmDB db, string rootDir, bool doCSG)
        {
            DTOforRender result = new DTOforRender();
            Dictionary<int, Solid> solids = new Dictionary<int, Solid>();
            int span;
            int i;

            // Elements are numbered from 1, so span is used as an inclusive upper bound.
            span = spmDBManager.GetRazdelMaxIndex(db, "NRAN");
            for(i=1; i<=span; i++)
            {
                // n indexes the type-level tables (SPEC, STPRAN), while i stays the element index
                // used for STPAR, TELO and the solid's key.
                int n = spmDBManager.GetIntValue(db, "NRAN", i);
                string tip = spmDBManager.GetStringValue(db, "TIP", i);
                // The TIP checks that follow compare exact strings, so a value with surrounding
                // spaces matches none of them and yields no solid.
                if (tip == "3")
                {
                    // The SPEC comparison is trimmed and lower-cased, so "StlBin " also takes this
                    // branch.
                    if (spmDBManager.GetStringValue(db, "SPEC", n).Trim().ToLower() == "stlbin")
                    {
                        // range[1] is where this type's parameter names start in IDEN; params_[0]
                        // is how many parameters the element has and params_[1] is where its
                        // values start.
                        List<int> range = spmDBManager.GetIntArrayValue(db, "STPRAN", n);
                        List<int> params_ = spmDBManager.GetIntArrayValue(db, "STPAR", i);
                        string fstl = string.Empty;
                        // If several parameters carry the file name, the last one read wins,
                        // because fstl is overwritten on every match.
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1]+k;
                            int j1 = range[1] + k;
                            // The name is compared exactly, without trimming or case folding,
                            // unlike SPEC.
                            if (spmDBManager.GetStringValue(db, "IDEN", j1) == "Файл")
                            {
                                fstl = spmDBManager.GetStringValue(db, "ZPAR", j);
                            }
                        }

                        // An empty path is reported as an error and the element gets no solid, so
                        // DoOperation later treats it as absent.
                        if (fstl != string.Empty)
                        {
                            FileInfo f = new FileInfo(fstl);
                            if (f.Exists)
                            {
                                // The whole file is read into memory; an empty file is skipped
                                // silently, without an error message.
                                var buffer = System.IO.File.ReadAllBytes(fstl);
                                if (buffer.Length > 0)
                                {
                                    // The triangle count is taken from the buffer first, and
                                    // getTriangles uses it to know how many records to read.
                                    var tcount = STL.getTrianglesCount(buffer);
                                    var triangles = STL.getTriangles(buffer, tcount);
                                    var polygons = new List<Csg.Polygon>();
                                    for (var itri = 0; itri < triangles.Count; itri++)
                                    {
                                        // Each STL triangle becomes one three-vertex Csg polygon
                                        // with zero texture coordinates; no normals are passed
                                        // here.
                                        var poly = new Csg.Polygon(new List<Csg.Vertex>
                                        {
                                            new Csg.Vertex(new(triangles[itri].Point1.X, triangles[itri].Point1.Y, triangles[itri].Point1.Z), new(0, 0)),
                                            new Csg.Vertex(new(triangles[itri].Point2.X, triangles[itri].Point2.Y, triangles[itri].Point2.Z), new(0, 0)),
                                            new Csg.Vertex(new(triangles[itri].Point3.X, triangles[itri].Point3.Y, triangles[itri].Point3.Z), new(0, 0))
                                        });
                                        polygons.Add(poly);
                                    }
                                    // The solid's ID is set to the element index, so it lines up
                                    // with the keys used by DoOperation and the MS lookups.
                                    var sld = Solid.FromPolygons(polygons);
                                    sld.ID = i;
                                    // A trimmed TELO of "-" marks a body to be cut away; every
                                    // other value, including empty, gives "union". Operation is
                                    // only copied into the output, while DoOperation reads TELO
                                    // again from the database.
                                    if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                                    {
                                        sld.Operation = "subtract";
                                    }
                                    else
                                    {
                                        sld.Operation = "union";
                                    }
                                    solids.Add(sld.ID, sld);
                                }
                            }
                            else
                            {
                                SayError(string.Format("Файл {0} не существует!", fstl));
                            }
                        }
                        else
                        {
                            SayError("Файл STL не указан!");
                        }
                    }
                    else
                    {
                        //get plast
                        List<int> range = spmDBManager.GetIntArrayValue(db, "STPRAN", n);
                        // Same name/value slicing as the STL branch, but values come from the
                        // numeric PAR table.
                        List<int> params_ = spmDBManager.GetIntArrayValue(db, "STPAR", i);
                        float ntop = 0;
                        // Maps each parameter name to its value. Only the first occurrence of a
                        // name is kept, and keys are case-sensitive, so "X1" and "x1" are
                        // different entries.
                        Dictionary<string, float> dict_plast = new Dictionary<string, float>();
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string iden = spmDBManager.GetStringValue(db, "IDEN", j1);
                            float z = spmDBManager.GetFloatValue(db, "PAR", j);
                            if (!dict_plast.ContainsKey(iden))
                            {
                                dict_plast.Add(iden, z);
                            }
                            // ntop is matched case-insensitively after trimming and, unlike the
                            // dictionary, takes the last occurrence.
                            if (iden.Trim().ToLower() == "ntop") { ntop = spmDBManager.GetFloatValue(db, "PAR", j); }
                        }

                        var vertices = new List<Csg.Vertex> {  };

                        // Walks "top" entries in groups of four: itop = 1, 5, 9, ... while itop <=
                        // ntop. With ntop = 8 there are two groups, top1..top4 and top5..top8,
                        // giving two triangles and six vertices. A group is used only if all four
                        // top keys exist.
                        for (int itop = 1; itop <= ntop; itop = itop + 4)
                        {
                            if (dict_plast.ContainsKey("top" + itop))
                            {
                                if (dict_plast.ContainsKey("top" + (itop + 1)))
                                {
                                    if (dict_plast.ContainsKey("top" + (itop + 2)))
                                    {
                                        if (dict_plast.ContainsKey("top" + (itop + 3)))
                                        {
                                            int p1 = (int)dict_plast["top" + (itop)];
                                            int p2 = (int)dict_plast["top" + (itop + 1)];
                                            int p3 = (int)dict_plast["top" + (itop + 2)];
                                            int p4 = (int)dict_plast["top" + (itop + 3)];
                                            // The second, third and fourth entries of a group name
                                            // the corner points; a group is dropped if any of
                                            // those corners lacks an x, y or z value.
                                            if (!new[] { p2, p3, p4 }.All(p => dict_plast.ContainsKey("x" + p) && dict_plast.ContainsKey("y" + p) && dict_plast.ContainsKey("z" + p)))
                                            {
                                                continue;
                                            }
                                            // Corners are read as "x"+p, "y"+p, "z"+p. With top2 =
                                            // 7 the first corner is (x7, y7, z7); the float stored
                                            // under a top key is truncated to an int to build the
                                            // name.
                                            var v1 = new Csg.Vertex(new(dict_plast["x" + p2], dict_plast["y" + p2], dict_plast["z" + p2]), new(0, 0));
                                            vertices.Add(v1);
                                            var v2 = new Csg.Vertex(new(dict_plast["x" + p3], dict_plast["y" + p3], dict_plast["z" + p3]), new(0, 0));
                                            vertices.Add(v2);
                                            var v3 = new Csg.Vertex(new(dict_plast["x" + p4], dict_plast["y" + p4], dict_plast["z" + p4]), new(0, 0));
                                            vertices.Add(v3);
                                        }
                                    }
                                }
                            }
                        }
                        // The flat vertex list, three per kept group, is handed to
                        // SolidFromTriangles. If no group survived, the list is empty.
                        var tri = Csg.Solids.SolidFromTriangles(vertices);
                        tri.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            tri.Operation = "subtract";
                        }
                        else
                        {
                            tri.Operation = "union";
                        }
                        solids.Add(tri.ID, tri);
                    }
                }
                // Contour body: pairs of points from the "top" entries are collected into a closed
                // outline in the YZ plane and extruded by a fixed 0.1.
                if (tip == "1")
                {
                    List<int> range = spmDBManager.GetIntArrayValue(db, "STPRAN", n);
                    List<int> params_ = spmDBManager.GetIntArrayValue(db, "STPAR", i);

                    // The parameter gathering repeats the TIP 3 plast branch: first value per name
                    // wins, last ntop wins.
                    float ntop = 0;
                    Dictionary<string, float> dict_plast = new Dictionary<string, float>();
                    for (int k = 0; k < params_[0]; k++)
                    {
                        int j = params_[1] + k;
                        int j1 = range[1] + k;
                        string iden = spmDBManager.GetStringValue(db, "IDEN", j1);
                        float z = spmDBManager.GetFloatValue(db, "PAR", j);
                        if (!dict_plast.ContainsKey(iden))
                        {
                            dict_plast.Add(iden, z);
                        }
                        if (iden.Trim().ToLower() == "ntop") { ntop = spmDBManager.GetFloatValue(db, "PAR", j); }
                    }

                    var vertices = new List<Csg.Vertex> { };

                    // Steps by two but reads three entries, so consecutive windows overlap: itop =
                    // 1 reads top1..top3 and itop = 3 reads top3..top5. The end point of one
                    // window is the start point of the next and is added twice. A window whose
                    // third entry is missing, such as top5 when ntop = 4, is skipped.
                    for (int itop = 1; itop <= ntop; itop = itop+2)
                    {
                        if (dict_plast.ContainsKey("top" + (itop)))
                        {
                            if (dict_plast.ContainsKey("top" + (itop + 1)))
                            {
                                if (dict_plast.ContainsKey("top" + (itop + 2)))
                                {
                                    int p1 = (int)dict_plast["top" + (itop)];
                                    int p2 = (int)dict_plast["top" + (itop + 1)];
                                    int p3 = (int)dict_plast["top" + (itop + 2)];
                                    // p1 and p3 need both x and y values. p2 needs them too,
                                    // unless p2 is 0, which lets a window pass without a middle
                                    // point.
                                    if (
                                        dict_plast.ContainsKey("x" + p1) && dict_plast.ContainsKey("x" + p3) && (dict_plast.ContainsKey("x" + p2) || p2== 0) &&
                                        dict_plast.ContainsKey("y" + p1) && dict_plast.ContainsKey("y" + p3) && (dict_plast.ContainsKey("y" + p2) || p2 == 0)
                                        )
                                    {
                                        // The point's y goes into Y and its x goes into Z, with X
                                        // fixed at 0, so the outline lies in the YZ plane. Only p1
                                        // and p3 become vertices; p2 is checked but never placed.
                                        var v1 = new Csg.Vertex(new(0, dict_plast["y" + p1], dict_plast["x" + p1]), new(0, 0));
                                        vertices.Add(v1);
                                        var v3 = new Csg.Vertex(new(0, dict_plast["y" + p3], dict_plast["x" + p3]), new(0, 0));
                                        vertices.Add(v3);
                                    }
                                }
                            }
                        }
                    }

 
                    // The outline is extruded with thickness 0.1, the same PlastZY call that the
                    // priz and plast primitives use with their own heights.
                    var tri = Csg.Solids.PlastZY(vertices, 0.1f);
                    tri.ID = i;
                    if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                    {
                        tri.Operation = "subtract";
                    }
                    else
                    {
                        tri.Operation = "union";
                    }
                    solids.Add(tri.ID, tri);
                }
                // Primitive bodies: SPEC picks the shape and each branch scans the element's
                // parameters for its own names. A missing parameter leaves its dimension at 0.
                if (tip == "0")
                {
                    string spec = spmDBManager.GetStringValue(db, "SPEC", n);

                    List<int> range = spmDBManager.GetIntArrayValue(db, "STPRAN", n);
                    List<int> params_ = spmDBManager.GetIntArrayValue(db, "STPAR", i);

                    // Each SPEC comparison is trimmed and lower-cased; the values are distinct, so
                    // at most one branch runs. The "plast" branch uses a prefix test instead of
                    // equality.
                    if (spec.Trim().ToLower() == "paral")
                    {
                        float lengthX = 0;
                        float lengthY = 0;
                        float lengthZ = 0;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            // Box edges come from the three named parameters along X, Y and Z; a
                            // later duplicate name overwrites an earlier value.
                            if (z.Trim().ToLower() == "о1")
                            {
                                lengthX = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "о2")
                            {
                                lengthY = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "о3")
                            {
                                lengthZ = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                        }
                        // The size vector is (lengthX, lengthY, lengthZ) and the second vector is
                        // (lengthX/2, 0, 0), which shifts the box along X only.
                        var solid = Csg.Solids.Cube(new(lengthX, lengthY, lengthZ), new Vector3D(lengthX / 2, 0, 0));
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }
                    // Cube: one edge length feeds all three sides.
                    if (spec.Trim().ToLower() == "kub")
                    {
                        float lengthX = 0;
                        float lengthY = 0;
                        float lengthZ = 0;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            // The four names tested are look-alike letters from two alphabets, so
                            // whichever spelling the database uses sets the edge. If more than one
                            // is present, the last one read wins.
                            if (z.Trim().ToLower() == "p")
                            {
                                lengthX = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "a")
                            {
                                lengthX = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "а")
                            {
                                lengthX = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "р")
                            {
                                lengthX = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                        }
                        // Copying the edge into Y and Z makes the same Cube call as the box branch
                        // build a cube.
                        lengthY = lengthX;
                        lengthZ = lengthX;
                        var solid = Csg.Solids.Cube(new(lengthX, lengthY, lengthZ), new Vector3D(lengthX / 2, 0, 0));
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }
                    // Sphere: the named parameter is a diameter and is halved, so a value of 10
                    // gives radius 5. The sphere is centred at the origin.
                    if (spec.Trim().ToLower() == "sfera")
                    {
                        float radius = 0;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            // Only an exact lower-cased, trimmed match sets the diameter;
                            // otherwise the radius stays 0.
                            if (z.Trim().ToLower() == "д")
                            {
                                radius = spmDBManager.GetFloatValue(db, "PAR", j)/2;
                            }
                        }
                        var solid = Csg.Solids.Sphere(new SphereOptions { Center = new(0, 0, 0), Radius = radius});
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }
                    // Cylinder along +X, from the origin to (length, 0, 0), with a diameter
                    // parameter halved into a radius.
                    if (spec.Trim().ToLower() == "cilindr")
                    {
                        float radius = 0;
                        float length = 0;
                        // Number of side segments: 24 unless the "ogr" parameter sets it, and a 0
                        // value falls back to 24, so the count is never 0 from this input.
                        int ogr = 24;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            if (z.Trim().ToLower() == "д")
                            {
                                radius = spmDBManager.GetFloatValue(db, "PAR", j)/2;
                            }
                            if (z.Trim().ToLower() == "в")
                            {
                                length = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "ogr")
                            {
                                ogr = (int)spmDBManager.GetFloatValue(db, "PAR", j);
                                if (ogr == 0) { ogr = 24; }
                            }
                        }
                        // The same radius at both ends gives a straight cylinder; SectorAngle 360
                        // closes it fully around the axis.
                        var solid = Csg.Solids.Cylinder(new CylinderOptions { 
                            RadiusStart = radius,
                            RadiusEnd = radius,
                            Start = new(0, 0, 0),
                            End = new(length, 0, 0),
                            Resolution = ogr,
                            SectorAngle = 360.0
                        });
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }

                    // Cone or frustum: two diameters, each halved, give the start and end radii.
                    // With д1 = 20 and д2 = 10 the radius narrows from 10 to 5 along X.
                    if (spec.Trim().ToLower() == "konus")
                    {
                        float radius1 = 0;
                        float radius2 = 0;
                        float length = 0;
                        int ogr = 24;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            // The same ogr handling as the cylinder follows, defaulting to 24
                            // segments when absent or 0.
                            if (z.Trim().ToLower() == "д1")
                            {
                                radius1 = spmDBManager.GetFloatValue(db, "PAR", j) / 2;
                            }
                            if (z.Trim().ToLower() == "д2")
                            {
                                radius2 = spmDBManager.GetFloatValue(db, "PAR", j) / 2;
                            }
                            if (z.Trim().ToLower() == "в")
                            {
                                length = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "ogr")
                            {
                                ogr = (int)spmDBManager.GetFloatValue(db, "PAR", j);
                                if (ogr == 0) { ogr = 24; }
                            }
                        }
                        var solid = Csg.Solids.Cylinder(new CylinderOptions
                        {
                            RadiusStart = radius1,
                            RadiusEnd = radius2,
                            Start = new(0, 0, 0),
                            End = new(length, 0, 0),
                            Resolution = ogr,
                            SectorAngle = 360.0
                        });
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }

                    // Pyramid: built with the cylinder generator at a low segment count, so the
                    // round cross-section becomes a polygon.
                    if (spec.Trim().ToLower() == "piramida")
                    {
                        float radius1 = 0;
                        float radius2 = 0;
                        float length = 0;
                        // Six segments by default, and again when "кгр" is 0, giving a hexagonal
                        // frustum. Another "кгр" value sets a different number of sides.
                        int ogr = 6;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            if (z.Trim().ToLower() == "кл1")
                            {
                                radius1 = spmDBManager.GetFloatValue(db, "PAR", j) / 2;
                            }
                            if (z.Trim().ToLower() == "кл2")
                            {
                                radius2 = spmDBManager.GetFloatValue(db, "PAR", j) / 2;
                            }
                            if (z.Trim().ToLower() == "в")
                            {
                                length = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "кгр")
                            {
                                ogr = (int)spmDBManager.GetFloatValue(db, "PAR", j);
                                if (ogr == 0) { ogr = 6; }
                            }
                        }
                        // The two halved "кл" values become the start and end radii of that
                        // faceted frustum along X.
                        var solid = Csg.Solids.Cylinder(new CylinderOptions
                        {
                            RadiusStart = radius1,
                            RadiusEnd = radius2,
                            Start = new(0, 0, 0),
                            End = new(length, 0, 0),
                            Resolution = ogr,
                            SectorAngle = 360.0
                        });
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }

                    // Hexagonal prism: the "кл" value is the distance across flats. The outline is
                    // laid out in the YZ plane and extruded by "в".
                    if (spec.Trim().ToLower() == "priz6")
                    {
                        float cl = 0;
                        float height = 0;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            if (z.Trim().ToLower() == "кл")
                            {
                                cl = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "в")
                            {
                                height = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                        }
                        // The circumradius is R = cl/√3, and the side vertices sit at z = ±cl/2,
                        // which is R·√3/2, so opposite flats are cl apart. For cl = 10, R ≈ 5.774:
                        // the points are (y ±5.774, z 0) and (y ±2.887, z ±5).
                        var solid = Csg.Solids.PlastZY(new List<Csg.Vertex>
                        {
                            new Csg.Vertex(new(0, (cl/Math.Sqrt(3)), 0), new(0, 0)),
                            new Csg.Vertex(new(0, (cl/Math.Sqrt(3))/2, cl/2), new(0, 0)),
                            new Csg.Vertex(new(0, -(cl/Math.Sqrt(3))/2, cl/2), new(0, 0)),
                            new Csg.Vertex(new(0, -(cl/Math.Sqrt(3)), 0), new(0, 0)),
                            new Csg.Vertex(new(0, -(cl/Math.Sqrt(3))/2, -cl/2), new(0, 0)),
                            new Csg.Vertex(new(0, (cl/Math.Sqrt(3))/2, -cl/2), new(0, 0))

                        }, height);
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }

                    // Octagonal prism: "кл" is again the distance across flats and "в" the
                    // extrusion height.
                    if (spec.Trim().ToLower() == "priz8")
                    {
                        float height = 0;
                        float cl = 0;
                        for (int k = 0; k < params_[0]; k++)
                        {
                            int j = params_[1] + k;
                            int j1 = range[1] + k;
                            string z = spmDBManager.GetStringValue(db, "IDEN", j1);
                            if (z.Trim().ToLower() == "кл")
                            {
                                cl = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                            if (z.Trim().ToLower() == "в")
                            {
                                height = spmDBManager.GetFloatValue(db, "PAR", j);
                            }
                        }
                        // With a = cl/(2(1+√2)), which is half a side of a regular octagon whose
                        // flats are cl apart, the eight points are (±cl/2, ±a) and (±a, ±cl/2), in
                        // order around the outline. For cl = 10, a ≈ 2.071.
                        var solid = Csg.Solids.PlastZY(new List<Csg.Vertex>
                        {
                            new Csg.Vertex(new(0, cl/2, cl/((1+Math.Sqrt(2))*2)  ), new(0, 0)),
                            new Csg.Vertex(new(0, cl/((1+Math.Sqrt(2))*2), cl/2  ), new(0, 0)),
                            new Csg.Vertex(new(0, -cl/((1+Math.Sqrt(2))*2), cl/2 ), new(0, 0)),
                            new Csg.Vertex(new(0, -cl/2, cl/((1+Math.Sqrt(2))*2) ), new(0, 0)),

                            new Csg.Vertex(new(0, -cl/2, -cl/((1+Math.Sqrt(2))*2)), new(0, 0)),
                            new Csg.Vertex(new(0, -cl/((1+Math.Sqrt(2))*2), -cl/2), new(0, 0)),
                            new Csg.Vertex(new(0, cl/((1+Math.Sqrt(2))*2), -cl/2 ), new(0, 0)),
                            new Csg.Vertex(new(0, cl/2, -cl/((1+Math.Sqrt(2))*2) ), new(0, 0)),

                        }, height);
                        solid.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            solid.Operation = "subtract";
                        }
                        else
                        {
                            solid.Operation = "union";
                        }
                        solids.Add(solid.ID, solid);
                    }

                    // Any SPEC starting with "plast" builds a user-drawn contour from named Y/Z
                    // pairs and extrudes it by the height.
                    if (spec.Trim().ToLower().StartsWith("plast"))
                    {
                        float height = 0;
                        // Unlike the other branches, this one reads the element's parameters
                        // through spmUtils as a name-to-value dictionary rather than scanning the
                        // slices itself.
                        Dictionary<string, float> parameters = spmUtils.GetParametersFloatValues(db, i, false);
                        if (parameters.ContainsKey("в")) { height = parameters["в"]; }
                        // The upper-case name is checked second, so it wins when both spellings
                        // exist; with neither, the height stays 0.
                        if (parameters.ContainsKey("В")) { height = parameters["В"]; }


                        List<Csg.Vertex> vertexes = new List<Csg.Vertex>();
                        // Scans indices 1..20 in order, so the outline follows the numbering. An
                        // index is used only when both Z and Y exist; Z3 without Y3 simply drops
                        // point 3.
                        for (int j = 1; j < 21; j++)
                        {
                            if (parameters.ContainsKey("Z" + j) && parameters.ContainsKey("Y"+j)) {
                                float z = 0, y = 0;
                                z = parameters["Z" + j];
                                y = parameters["Y"+j];

                                vertexes.Add(new (new(0, y, z), new(0, 0)));
                            }
                        }
                        // The points go in as (0, y, z), in the same YZ plane as the TIP 1
                        // contour.
                        var _plast = Csg.Solids.PlastZY(vertexes, height);
                        _plast.ID = i;
                        if (spmDBManager.GetStringValue(db, "TELO", i).Trim() == "-")
                        {
                            _plast.Operation = "subtract";
                        }
                        else
                        {
                            _plast.Operation = "union";
                        }
                        solids.Add(_plast.ID, _plast);
                    }

                    if (spec.Trim().ToLower() == "shift")
                    {
                        Dictionary<string, float> parameters = spmUtils.GetParametersFloatValues(db, i, false);
                        if (parameters.ContainsKey("l")) { float l = parameters["l"]; }
                        if (parameters.ContainsKey("L")) { float l = parameters["L"]; }
                        if (parameters.ContainsKey("в")) { float h = parameters["в"]; }
                        if (parameters.ContainsKey("В")) { float h = parameters["В"]; }
                    }
                }
            }

            // Iterates over a copy of the keys, so entries in the dictionary can be replaced with
            // their transformed solids inside the loop.
            int[] solidIDs = new int[solids.Keys.Count];
            solids.Keys.CopyTo(solidIDs, 0);
            SayInfo("Проход по всем БЭФ (всего=" + solids.Count.ToString() + ")");
            for (int i2 =0; i2 < solidIDs.Length; i2++)
            {
                // Actions come back with the outermost container's actions first and the element's
                // own actions last.
                var actions = GetReverseMSActionsChain(db, solids[solidIDs[i2]].ID);
                SayInfo(string.Format("{0}: actions.Count = {1}", solids[solidIDs[i2]].ID, actions.Count));
                // Stays null when no action matches a known type, in which case the solid is left
                // untouched.
                Matrix4x4 matrix = null;
                for (int k = 0; k < actions.Count; k++)
                {
                    if (actions[k].ActionType == (int)spmMSaction.shiftX)
                    {
                        SayInfo(string.Format("{0}: Будем сдвигать по X на {1}", solids[solidIDs[i2]].ID, actions[k].ActionValue));
                        if (matrix == null)
                        {
                            matrix = Matrix4x4.Translation(new(actions[k].ActionValue, 0, 0));
                        }
                        else
                        {
                            // Each new action's matrix is multiplied on the left of the product
                            // built so far; the same rule is used for all six action types, so the
                            // chain order fixes the composed result.
                            matrix = Matrix4x4.Translation(new(actions[k].ActionValue, 0, 0)) * matrix;
                        }
                    }
                    if (actions[k].ActionType == (int)spmMSaction.shiftY)
                    {
                        SayInfo(string.Format("{0}: Будем сдвигать по Y на {1}", solids[solidIDs[i2]].ID, actions[k].ActionValue));
                        if (matrix == null)
                        {
                            matrix = Matrix4x4.Translation(new(0, actions[k].ActionValue, 0));
                        }
                        else
                        {
                            matrix = Matrix4x4.Translation(new(0, actions[k].ActionValue, 0)) * matrix;
                        }
                    }
                    if (actions[k].ActionType == (int)spmMSaction.shiftZ)
                    {
                        SayInfo(string.Format("{0}: Будем сдвигать по Z на {1}", solids[solidIDs[i2]].ID, actions[k].ActionValue));
                        if (matrix == null)
                        {
                            matrix = Matrix4x4.Translation(new(0, 0, actions[k].ActionValue));
                        }
                        else
                        {
                            matrix = Matrix4x4.Translation(new(0, 0, actions[k].ActionValue)) * matrix;
                        }
                    }
                    if (actions[k].ActionType == (int)spmMSaction.rotateX)
                    {
                        SayInfo(string.Format("{0}: Будем вращать по X на {1}", solids[solidIDs[i2]].ID, actions[k].ActionValue));
                        if (matrix == null)
                        {
                            matrix = Matrix4x4.RotationX(actions[k].ActionValue);
                        }
                        else
                        {
                            matrix = Matrix4x4.RotationX(actions[k].ActionValue) * matrix;
                        }
                    }
                    if (actions[k].ActionType == (int)spmMSaction.rotateY)
                    {
                        SayInfo(string.Format("{0}: Будем вращать по Y на {1}", solids[solidIDs[i2]].ID, actions[k].ActionValue));
                        if (matrix == null)
                        {
                            matrix = Matrix4x4.RotationY(actions[k].ActionValue);
                        }
                        else
                        {
                            matrix = Matrix4x4.RotationY(actions[k].ActionValue) * matrix;
                        }
                    }
                    if (actions[k].ActionType == (int)spmMSaction.rotateZ)
                    {
                        SayInfo(string.Format("{0}: Будем вращать по Z на {1}", solids[solidIDs[i2]].ID, actions[k].ActionValue));
                        if (matrix == null)
                        {
                            matrix = Matrix4x4.RotationZ(actions[k].ActionValue);
                        }
                        else
                        {
                            matrix = Matrix4x4.RotationZ(actions[k].ActionValue) * matrix;
                        }
                    }
                }
                // Transform returns a new solid, which replaces the old one under the same key.
                if (matrix != null)
                {
                    solids[solidIDs[i2]] = solids[solidIDs[i2]].Transform(matrix);
                }
            }

            // With doCSG, the output holds at most one combined item; without it, it holds one
            // item per built solid.
            if (doCSG)
            {
                // The combination starts at element 1 and follows its sibling and child links.
                // Solids not reachable from element 1 are left out of the result.
                var root = DoOperation(db, 1, solids);
                if (root != null)
                {
                    RenderItem res = new RenderItem();
                    res.ID = root.ID;
                    res.Operation = root.Operation;
                    res.Polygons = GetPolygons(root);
                    result.Items.Add(res);
                }

            }
            else
            {
                // Uncombined mode: each solid keeps its own Operation tag, so the consumer can see
                // which bodies are subtractive.
                for (int i2 = 0; i2 < solidIDs.Length; i2++)
                {
                    RenderItem res = new RenderItem();
                    res.ID = solids[solidIDs[i2]].ID;
                    res.Operation = solids[solidIDs[i2]].Operation;
                    res.Polygons = GetPolygons(solids[solidIDs[i2]]);
                    result.Items.Add(res);
                }
            }

            return result;
        }

        /// <summary>
        /// Combines the solids of the sibling chain that starts at id, following SPSLED links until
        /// one is 0 or negative. A node with a child (SLED &gt; 0) is first reduced by a recursive
        /// call on that child's chain. Example: chain 1 → 4, solid 1 exists, node 4 has SLED = 5
        /// whose subtree yields S, and TELO(4) = "-", so the result is solid1 minus S. Returns null
        /// if nothing in the chain produced a solid.
        /// </summary>
        public Solid DoOperation(spmDB db, int id, Dictionary<int, Solid> solids)
        {
            Solid result = null;
            // The next sibling is fetched after each step, so the walk only ends on a non-positive
            // link; a link that points back into the chain would loop.
            for (int j = id; j > 0; j = spmDBManager.GetIntValue(db, "SPSLED", j))
            {
                string telo = spmDBManager.GetStringValue(db, "TELO", j);
                int firstChild = spmDBManager.GetIntValue(db, "SLED", j);
                // The first node that has its own solid seeds the result directly, and its
                // children are not visited.
                if (result == null && solids.ContainsKey(j))
                {
                    result = solids[j];
                }
                else
                {
                    Solid sld = null;
                    // Children take priority over the node's own solid: when SLED > 0, the
                    // combined subtree is used and any solid stored under j is ignored.
                    if (firstChild > 0)
                    {
                        sld = DoOperation(db, firstChild, solids);
                    }
                    else if (solids.ContainsKey(j))
                    {
                        sld = solids[j];
                    }
                    // The first non-null piece becomes the base; later pieces are cut away when
                    // that node's trimmed TELO is "-" and merged otherwise.
                    if (sld != null)
                    {
                        if (result == null && sld != null)
                        {
                            result = sld;
                        }
                        else if(telo.Trim()=="-")
                        {
                            result = result.Substract(new Solid[] { sld });
                        }
                        else
                        {
                            result = result.Union(new Solid[] { sld });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// One placement step: ActionType is compared with spmMSaction values and ActionValue is
        /// the shift amount or rotation angle.
        /// </summary>
        public class SpaceAction
        {
            public float ActionValue { get; set; }
            /// <summary>
            /// -1 until set.
            /// </summary>
            public int ActionType { get; set; } = -1;
        }

        /// <summary>
        /// Returns the chain of MS ancestors of id, from the outermost down to the direct parent,
        /// excluding id itself. Returns an empty list when the MS section is missing or id has no
        /// row.
        /// </summary>
        private List<int> GetReverseMSChain(spmDB db, int id)
        {
            List<int> result = new List<int>();
            if (!db.IntArrayValues.ContainsKey("MS"))
            {
                _log.Error("Не получается найти раздел MS");
                return result;
            }
            int parentID = -1;
            var ms = db.IntArrayValues["MS"];
            // Each MS row is (parent, child); only the first row whose child equals id is used.
            for (int i = 0; i < ms.Count; i++)
            {
                if (ms[i].Count>1 && ms[i][1] == id)
                {
                    parentID = ms[i][0];
                    // A parent of -1 marks the top, so the walk stops without adding it.
                    if (parentID == -1)
                    {
                        break;
                    }
                    // The recursion runs before the Add, which places higher ancestors earlier in
                    // the list.
                    result.AddRange(GetReverseMSChain(db, parentID));
                    result.Add(parentID);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the placement actions that apply to element id, with the outermost container's
        /// actions first, by recursing up the MS links before adding the actions from id's own row.
        /// Each action value is either a constant from PARMS or is read from a parameter of the
        /// owning element.
        /// </summary>
        private List<SpaceAction> GetReverseMSActionsChain(spmDB db, int id)
        {
            List<SpaceAction> result = new List<SpaceAction>();
            if (!db.IntArrayValues.ContainsKey("MS"))
            {
                SayError("Не получается найти раздел MS");
                return result;
            }
            int parentID = -1;
            // STMS rows are (count, start) ranges of MS rows, one per element, and are used below
            // to find which element owns an MS row.
            var stms = db.IntArrayValues["STMS"];
            var ms = db.IntArrayValues["MS"];
            for (int i = 0; i < ms.Count; i++)
            {
                // Only the first MS row whose child is id is used; the break at the end stops the
                // scan.
                if (ms[i].Count > 1 && ms[i][1] == id)
                {
                    parentID = ms[i][0];
                    // A parent of 0 is replaced by the PRED link of id.
                    if (parentID == 0)
                    {
                        // 0 модели - элемент, который ее содержит
                        parentID = spmDBManager.GetIntValue(db, "PRED", id);
                    }
                    // The ancestors' actions are appended first, so they come before this row's
                    // own actions.
                    if (parentID != -1)
                    {
                        result.AddRange(GetReverseMSActionsChain(db, parentID));
                    }
                    // STPMS is 1-based, hence i+1 for the 0-based MS row; its (count, start) pair
                    // selects this row's entries in TIPPMS, PARMS and WWPMS.
                    List<int> stpms = spmDBManager.GetIntArrayValue(db, "STPMS", i+1);
                    for (int j = 0; j < stpms[0]; j++)
                    {
                        int v = stpms[1] + j;
                        int actionType = spmDBManager.GetIntValue(db, "TIPPMS", v);
                        float value = spmDBManager.GetFloatValue(db, "PARMS", v);
                        // WWPMS gives a 1-based parameter index whose value replaces PARMS; a
                        // negative index means the same parameter with its sign flipped. 0 keeps
                        // the PARMS constant.
                        int parIndex = spmDBManager.GetIntValue(db, "WWPMS", v);
                        bool negate = parIndex < 0;
                        if (negate)
                        {
                            parIndex = parIndex * -1;
                        }
                        // The parameter lookup is skipped when the row has no parent (-1), so such
                        // rows always use the constant.
                        if (parIndex != 0 && parentID != -1)
                        {
                            int elemID = -1;
                            // The owning element is the first STMS range that contains MS row i+1.
                            // Example: STMS[k] = (3, 10) covers rows 10, 11 and 12, so row 11 maps
                            // to element k+1.
                            for (int k = 0; k < stms.Count; k++)
                            {
                                // Range check is start <= row < start + count.
                                if (i+1 >= stms[k][1] && i+1 < stms[k][1]+stms[k][0])
                                {
                                    elemID = k+1;
                                    break;
                                }
                            }
                            if (elemID == -1)
                            {
                                SayError("Не получилось найти элемент через STMS");
                            }
                            else
                            {
                                var stpar = spmDBManager.GetIntArrayValue(db, "STPAR", elemID);
                                // Parameter indices are 1-based within the element's STPAR slice.
                                // With STPAR start 20 and parIndex 2, the value is PAR[21],
                                // negated when WWPMS was -2.
                                int ri = stpar[1] + parIndex - 1;
                                value = spmDBManager.GetFloatValue(db, "PAR", ri);
                                if (negate)
                                {
                                    value *= -1;
                                }
                            }
                        }
                        SpaceAction action = new SpaceAction();
                        action.ActionType = actionType;
                        action.ActionValue = value;
                        result.Add(action);
                    }
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Converts degrees to radians: 180 gives π.
        /// </summary>
        private double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        private float DegreeToRadian(float angle)
        {
            return (float)(Math.PI * angle / 180.0);
        }

        /// <summary>
        /// Converts a Csg solid into DTO polygons. Each vertex's position is narrowed to float, and
        /// each vertex gets its polygon's plane normal rather than a smoothed normal, so every face
        /// renders flat.
        /// </summary>
        private List<Polygon> GetPolygons(Csg.Solid sol)
        {
            List<Polygon> result = new List<Polygon>();
            for (int i = 0; i < sol.Polygons.Count; i++)
            {
                Polygon p = new Polygon();
                for (int j = 0; j < sol.Polygons[i].Vertices.Count; j++)
                {
                    Vertex v = new Vertex((float)sol.Polygons[i].Vertices[j].Pos.X, (float)sol.Polygons[i].Vertices[j].Pos.Y, (float)sol.Polygons[i].Vertices[j].Pos.Z);
                    // All vertices of one polygon share this normal, taken from the polygon's
                    // plane.
                    v.NormalX = (float)sol.Polygons[i].Plane.Normal.X;
                    v.NormalY = (float)sol.Polygons[i].Plane.Normal.Y;
                    v.NormalZ = (float)sol.Polygons[i].Plane.Normal.Z;
                    p.FacePoints.Add(v);
                }
                result.Add(p);
            }
            return result;
        }

        /// <summary>
        /// Builds a cylinder along +X from the origin with the same options as the "cilindr" branch
        /// and returns its DTO polygons, using ng side segments.
        /// </summary>
        private List<Polygon> GetCilindr(float radius, float length, int ng)
        {
            var solid = Csg.Solids.Cylinder(new CylinderOptions
            {
                RadiusStart = radius,
                RadiusEnd = radius,
                Start = new(0, 0, 0),
                End = new(length, 0, 0),
                Resolution = ng,
                SectorAngle = 360.0
            });

            return GetPolygons(solid);
        }

        /// <summary>
        /// Like GetCilindr, but with separate start and end radii along X.
        /// </summary>
        private List<Polygon> GetKonus(float radius1, float radius2, float length, int ng)
        {
            var solid = Csg.Solids.Cylinder(new CylinderOptions
            {
                RadiusStart = radius1,
                RadiusEnd = radius2,
                Start = new(0, 0, 0),
                End = new(length, 0, 0),
                Resolution = ng,
                SectorAngle = 360.0
            });
            return GetPolygons(solid);
        }

        /// <summary>
        /// Builds a box by hand as DTO polygons: X spans 0..lengthX while Y and Z are centred on 0.
        /// The two X faces are split into two triangles each, and the other four faces are quads.
        /// Each vertex carries the face normal given after the position.
        /// </summary>
        private List<Polygon> GetParal(float lengthX, float lengthY, float lengthZ)
        {
            List<Polygon> result = new List<Polygon>();
            //X Y Z
            Polygon p = new Polygon();
            // The x = 0 face has normal (-1, 0, 0); its two triangles share the diagonal from (y+,
            // z-) to (y-, z+).
            p.FacePoints.Add(new Vertex(0, lengthY / 2, (lengthZ / 2), -1, 0, 0));
            p.FacePoints.Add(new Vertex(0, -(lengthY / 2), (lengthZ / 2), -1, 0, 0));
            p.FacePoints.Add(new Vertex(0, (lengthY / 2), -(lengthZ / 2), -1, 0, 0));
            result.Add(p);
            Polygon p1 = new Polygon();
            p1.FacePoints.Add(new Vertex(0, -(lengthY / 2), (lengthZ / 2), -1, 0, 0));
            p1.FacePoints.Add(new Vertex(0, -(lengthY / 2), -(lengthZ / 2), -1, 0, 0));
            p1.FacePoints.Add(new Vertex(0, (lengthY / 2), -(lengthZ / 2), -1, 0, 0));
            result.Add(p1);

            Polygon p2 = new Polygon();
            // The x = lengthX face, normal (+1, 0, 0), is also made of two triangles.
            p2.FacePoints.Add(new Vertex(lengthX, (lengthY / 2), (lengthZ / 2), 1, 0, 0));
            p2.FacePoints.Add(new Vertex(lengthX, (lengthY / 2), -(lengthZ / 2), 1, 0, 0));
            p2.FacePoints.Add(new Vertex(lengthX, -(lengthY / 2), -(lengthZ / 2), 1, 0, 0));
            result.Add(p2);
            Polygon p3 = new Polygon();
            p3.FacePoints.Add(new Vertex(lengthX, -(lengthY / 2), -(lengthZ / 2), 1, 0, 0));
            p3.FacePoints.Add(new Vertex(lengthX, -(lengthY / 2), (lengthZ / 2), 1, 0, 0));
            p3.FacePoints.Add(new Vertex(lengthX, (lengthY / 2), (lengthZ / 2), 1, 0, 0));
            result.Add(p3);

            // Z faces next, then Y faces, each a four-point quad at ±half length.
            Polygon p4 = new Polygon();
            p4.FacePoints.Add(new Vertex(0, (lengthY / 2), (lengthZ / 2), 0, 0, 1));
            p4.FacePoints.Add(new Vertex(lengthX, (lengthY / 2), (lengthZ / 2), 0, 0, 1));
            p4.FacePoints.Add(new Vertex(lengthX, -(lengthY / 2), (lengthZ / 2), 0, 0, 1));
            p4.FacePoints.Add(new Vertex(0, -(lengthY / 2), (lengthZ / 2), 0, 0, 1));
            result.Add(p4);
            Polygon p5 = new Polygon();
            p5.FacePoints.Add(new Vertex(lengthX, (lengthY / 2), -(lengthZ / 2), 0, 0, -1));
            p5.FacePoints.Add(new Vertex(0, (lengthY / 2), -(lengthZ / 2), 0, 0, -1));
            p5.FacePoints.Add(new Vertex(0, -(lengthY / 2), -(lengthZ / 2), 0, 0, -1));
            p5.FacePoints.Add(new Vertex(lengthX, -(lengthY / 2), -(lengthZ / 2), 0, 0, -1));
            result.Add(p5);

            Polygon p6 = new Polygon();
            p6.FacePoints.Add(new Vertex(0, (lengthY / 2), (lengthZ / 2), 0, 1, 0));
            p6.FacePoints.Add(new Vertex(0, (lengthY / 2), -(lengthZ / 2), 0, 1, 0));
            p6.FacePoints.Add(new Vertex(lengthX, (lengthY / 2), -(lengthZ / 2), 0, 1, 0));
            p6.FacePoints.Add(new Vertex(lengthX, (lengthY / 2), (lengthZ / 2), 0, 1, 0));
            result.Add(p6);
            Polygon p7 = new Polygon();
            p7.FacePoints.Add(new Vertex(0, -(lengthY / 2), (lengthZ / 2), 0, -1, 0));
            p7.FacePoints.Add(new Vertex(lengthX, -(lengthY / 2), (lengthZ / 2), 0, -1, 0));
            p7.FacePoints.Add(new Vertex(lengthX, -(lengthY / 2), -(lengthZ / 2), 0, -1, 0));
            p7.FacePoints.Add(new Vertex(0, -(lengthY / 2), -(lengthZ / 2), 0, -1, 0));
            result.Add(p7);

            // Every polygon's vertex order is reversed at the end, which flips the winding while
            // the stored normals stay as written above.
            foreach (Polygon p8 in result)
            {
                p8.FacePoints.Reverse();
            }


            return result;
        }

        /// <summary>
        /// Rotates positions and normals about the X axis by val degrees, returning new vertices; X
        /// is unchanged. At 90°, (0, 1, 0) maps to (0, 0, 1).
        /// </summary>
        private List<Vertex> RotateX(float val, List<Vertex> vertices)
        {
            List<Vertex> result = new List<Vertex>();
            float f = DegreeToRadian(val);
            for (int i = 0; i < vertices.Count; i++)
            {
                Vertex vert = new Vertex();
                float x = vertices[i].PointX;
                float y = vertices[i].PointY;
                float z = vertices[i].PointZ;
                float nx = vertices[i].NormalX;
                float ny = vertices[i].NormalY;
                float nz = vertices[i].NormalZ;
                vert.PointX = x;
                // Standard rotation: y' = cos·y − sin·z and z' = sin·y + cos·z. The same formulas
                // are applied to the normal so it stays perpendicular to the face.
                vert.PointY = (float)Math.Cos(f) * y - (float)Math.Sin(f) * z;
                vert.PointZ = (float)Math.Sin(f) * y + (float)Math.Cos(f) * z;
                vert.NormalX = nx;
                vert.NormalY = (float)Math.Cos(f) * ny - (float)Math.Sin(f) * nz;
                vert.NormalZ = (float)Math.Sin(f) * ny + (float)Math.Cos(f) * nz;
                result.Add(vert);
            }
            return result;
        }

        /// <summary>
        /// Rotates about the Y axis by val degrees; Y is kept. At 90°, (0, 0, 1) maps to (1, 0, 0),
        /// following x' = cos·x + sin·z and z' = −sin·x + cos·z.
        /// </summary>
        private List<Vertex> RotateY(float val, List<Vertex> vertices)
        {
            List<Vertex> result = new List<Vertex>();
            float f = DegreeToRadian(val);
            for (int i = 0; i < vertices.Count; i++)
            {
                Vertex vert = new Vertex();
                float x = vertices[i].PointX;
                float y = vertices[i].PointY;
                float z = vertices[i].PointZ;
                float nx = vertices[i].NormalX;
                float ny = vertices[i].NormalY;
                float nz = vertices[i].NormalZ;
                vert.PointX = (float)Math.Cos(f) * x + (float)Math.Sin(f) * z;
                vert.PointY = y;
                vert.PointZ = -(float)Math.Sin(f) * x + (float)Math.Cos(f) * z;
                vert.NormalX = (float)Math.Cos(f) * nx + (float)Math.Sin(f) * nz;
                vert.NormalY = ny;
                vert.NormalZ = -(float)Math.Sin(f) * nx + (float)Math.Cos(f) * nz;
                result.Add(vert);
            }
            return result;
        }

        /// <summary>
        /// Rotates about the Z axis by val degrees; Z is kept. At 90°, (1, 0, 0) maps to (0, 1, 0).
        /// Normals are rotated with the same formulas.
        /// </summary>
        private List<Vertex> RotateZ(float val, List<Vertex> vertices)
        {
            List<Vertex> result = new List<Vertex>();
            float f = DegreeToRadian(val);
            for (int i = 0; i < vertices.Count; i++)
            {
                Vertex vert = new Vertex();
                float x = vertices[i].PointX;
                float y = vertices[i].PointY;
                float z = vertices[i].PointZ;
                float nx = vertices[i].NormalX;
                float ny = vertices[i].NormalY;
                float nz = vertices[i].NormalZ;
                vert.PointX = (float)Math.Cos(f) * x - (float)Math.Sin(f) * y;
                vert.PointY = (float)Math.Sin(f) * x + (float)Math.Cos(f) * y;
                vert.PointZ = z;
                vert.NormalX = (float)Math.Cos(f) * nx - (float)Math.Sin(f) * ny;
                vert.NormalY = (float)Math.Sin(f) * nx + (float)Math.Cos(f) * ny;
                vert.NormalZ = nz;
                result.Add(vert);
            }
            return result;
        }

        /// <summary>
        /// Writes an informational line both to the log manager and to the console with the same
        /// text.
        /// </summary>
        private void SayInfo(string msg)
        {
            DateTime dt = DateTime.Now;
            // The time is zero-padded to two digits and milliseconds to three, so 9:05:03 plus 7
            // ms prints as "[GEOMETRY->09:05:03.007]". The label is padded with spaces to line up
            // with error lines.
            string txt = string.Format("[GEOMETRY->{0:00}:{1:00}:{2:00}.{3:000}] {4}: {5}", dt.Hour, dt.Minute, dt.Second, dt.Millisecond, "    Информация", msg);
            _log.Info(txt);
            Console.WriteLine(txt);
        }

        /// <summary>
        /// Like SayInfo but logs at error level with the error label; every error in this class is
        /// only reported and never thrown.
        /// </summary>
        private void SayError(string msg)
        {
            DateTime dt = DateTime.Now;
            string txt = string.Format("[GEOMETRY->{0:00}:{1:00}:{2:00}.{3:000}] {4}: {5}", dt.Hour, dt.Minute, dt.Second, dt.Millisecond, "        Ошибка", msg);
            _log.Error(txt);
            Console.WriteLine(txt);
        }
    }
}
