/*
 * Builds flat translucent meshes showing where shelves stand and where the aisle space in front of
 * them stays free, using Clipper polygon difference and a triangulator. UpdateCollisionMesh
 * handles one shelf centred on this object, and UpdateFloorCollisionMesh handles every placement
 * on a floor except one. Both turn rectangles into integer Clipper points by dividing by
 * store_unit_width, subtract footprints from the aisle-extended rectangles, and pass the resulting
 * PolyTree to CreatePath. CreatePath pools child objects cloned from shelfPath in path_list, and
 * UpdateCollision later recolours those same objects. Meshes are built in local XY at z = 0.
 */
using Sebastian.Geometry;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShelfCollision : MonoBehaviour
{
    /// <summary>
    /// Renderer of the single-shelf footprint mesh, recoloured red or green by UpdateCollision.
    /// </summary>
    public MeshRenderer collisionObjectRender;
    public MeshFilter collisionObjectFilter;

    /// <summary>
    /// Prefab cloned under this transform for every pooled path or footprint object, so it needs a
    /// MeshFilter and MeshRenderer.
    /// </summary>
    public GameObject shelfPath;
    /// <summary>
    /// Pool of aisle-area mesh objects filled by CreatePath; unused slots stay inactive rather than
    /// being destroyed.
    /// </summary>
    public List<GameObject> path_list;
    /// <summary>
    /// Pool of floor-mode footprint mesh objects filled by CreatePaths.
    /// </summary>
    public List<GameObject> subject_list;

    private void Awake()
    {
        // Runs before any Update call can use the pools, and replaces whatever lists were
        // serialized on the component.
        path_list = new List<GameObject>();
        subject_list = new List<GameObject>();
    }

    public void UpdateCollisionMesh(GameData.Placement data)
    {
        // Half extents, so the footprint rectangle is centred on the local origin.
        float width = data.shelfData.shelf_width / 2;
        float height = data.shelfData.shelf_height / 2;

        Vector2[] p_vertices2D = new Vector2[]
        {
            new Vector2(-width, -height),
            new Vector2(width, -height),
            new Vector2(width, height),
            new Vector2(-width, height)
        };

        // Aisle rectangle starts equal to the footprint and grows outward on the faces the shelf
        // opens onto.
        float left = -width;    float bottom = -height;
        float right = width;    float top = height;

        float aisle_width = ConfigManager.GetData("store_aisle_width").AsFloat;
        float unit_width = ConfigManager.GetData("store_unit_width").AsFloat;
        for (int i = 0; i < data.shelfData.shelf_forward.Count; i++)
        {
            // Each forward angle picks one side. For example, half width 2, half height 1, one
            // forward of 0 and aisle width 1.5 move bottom from -1 to -2.5. After the modulo, any
            // value that is not exactly 0, 90, 180 or 270, including a negative one, only logs an
            // error and adds nothing.
            int degree = data.shelfData.shelf_forward[i] % 360;

            if (degree == 0)
            {
                bottom -= aisle_width;
            }
            else if (degree == 90)
            {
                left -= aisle_width;
            }
            else if (degree == 180)
            {
                top += aisle_width;
            }
            else if (degree == 270)
            {
                right += aisle_width;
            }
            else
            {
                Debug.LogError("Degree Error");
            }
        }

        Vector2[] vertices2D = new Vector2[]
        {
            new Vector2(left, bottom), new Vector2(right, bottom), new Vector2(right, top), new Vector2(left, top)
        };

        // Clipper works on integers, so coordinates become counts of unit_width steps, and any
        // fraction of a step cannot be represented.
        var polyArray = new List<List<ClipperLib.IntPoint>>(1);
        polyArray.Add(new List<ClipperLib.IntPoint>(4));
        foreach (Vector2 v in vertices2D)
        {
            polyArray[0].Add(new ClipperLib.IntPoint(v.x / unit_width, v.y / unit_width));
        }
        var clipArray = new List<List<ClipperLib.IntPoint>>(1);
        clipArray.Add(new List<ClipperLib.IntPoint>(4));
        foreach (Vector2 v in p_vertices2D)
        {
            clipArray[0].Add(new ClipperLib.IntPoint(v.x / unit_width, v.y / unit_width));
        }

        ClipperLib.PolyTree final_solution = new ClipperLib.PolyTree();
        {
            ClipperLib.Clipper cpr = new ClipperLib.Clipper();

            cpr.AddPaths(polyArray, ClipperLib.PolyType.ptSubject, true);
            cpr.AddPaths(clipArray, ClipperLib.PolyType.ptClip, true);

            // Subtracting the footprint from the extended rectangle leaves only the aisle strips.
            // In the example above, that is the strip from (-2,-2.5) to (2,-1). The success flag
            // is not consulted.
            bool didSucceed = cpr.Execute(ClipperLib.ClipType.ctDifference, final_solution,
                                          ClipperLib.PolyFillType.pftNonZero, ClipperLib.PolyFillType.pftNonZero);
        }

        // The footprint mesh comes straight from the float vertices, while the aisle meshes come
        // from the integer result and are scaled back by unit_width.
        collisionObjectFilter.mesh = CreateMesh(p_vertices2D);
        CreatePath(final_solution);
        Print(final_solution);

    }

    /// <summary>
    /// The shelf whose placement_id equals exclude_id is left out, and every other placement on the
    /// floor contributes its footprint and aisle.
    /// </summary>
    public void UpdateFloorCollisionMesh(int floor_number, int exclude_id)
    {
        float EPSILON = 0.01f;
        // The small lift keeps the overlay above the floor surface, and the 90 degree X rotation
        // lays the local XY mesh plane onto the floor.
        transform.position = new Vector3(0, EPSILON, 0);
        transform.eulerAngles = new Vector3(90, 0, 0);

        int width = ConfigManager.GetData("store_grid_width").AsInt;
        float aisle_width = ConfigManager.GetData("store_aisle_width").AsFloat;
        float unit_width = ConfigManager.GetData("store_unit_width").AsFloat;

        GameData.PlayerPlacement data = UserManager.Instance.PlacementData;
        GameData.FloorData data_list = data.GetPlacementByFloor(floor_number);
        int cnt = data_list.placement.Count;

        var subjectArray = new List<List<ClipperLib.IntPoint>>();
        var clipArray = new List<List<ClipperLib.IntPoint>>();

        foreach (GameData.Placement p_data in data_list.placement)
        {
            if (p_data.placement_id == exclude_id)
                continue;

            // A rotation of 90 or 270 swaps the half extents, so the footprint's axis-aligned box
            // matches the turned shelf.
            bool horizontal = ((p_data.rotation % 360) == 90 || (p_data.rotation % 360) == 270) ? true : false;
            float w_width = p_data.shelfData.shelf_width / 2;
            float w_height = p_data.shelfData.shelf_height / 2;
            if (horizontal)
            {
                float temp = w_width;
                w_width = w_height;
                w_height = temp;
            }

            // position_x and position_y are treated as the lower-left corner, so adding the half
            // extents gives the centre that both rectangles are built around.
            float x = (float)p_data.position_x + w_width;
            float y = (float)p_data.position_y + w_height;

            Vector2[] p_vertices2D = new Vector2[]
            {
                new Vector2(x - w_width, y - w_height),
                new Vector2(x + w_width, y - w_height),
                new Vector2(x + w_width, y + w_height),
                new Vector2(x - w_width, y + w_height)
            };
            float left = -w_width; float bottom = -w_height;
            float right = w_width; float top = w_height;
            for (int i = 0; i < p_data.shelfData.shelf_forward.Count; i++)
            {
                // Aisle sides follow the placement rotation added to the shelf's own forward
                // angle. For example, rotation 90 plus forward 0 gives 90 and grows the left side.
                int shelf_forwards = (p_data.rotation + p_data.shelfData.shelf_forward[i]) % 360;
                if (shelf_forwards == 0)
                {
                    bottom -= aisle_width;
                }
                else if (shelf_forwards == 90)
                {
                    left -= aisle_width;
                }
                else if (shelf_forwards == 180)
                {
                    top += aisle_width;
                }
                else if (shelf_forwards == 270)
                {
                    right += aisle_width;
                }
                else
                {
                    Debug.LogError("Degree Error");
                }
            }
            Vector2[] vertices2D = new Vector2[]
            {
                new Vector2(x + left, y + bottom), new Vector2(x + right, y + bottom), new Vector2(x + right,y + top), new Vector2(x + left,y + top)
            };

            // Degenerate rectangles are skipped, so a shelf with zero width or height adds neither
            // an aisle subject nor a footprint clip.
            if (Math.Abs((left - right) * (top - bottom)) > 0)
            {
                List<ClipperLib.IntPoint> temp = new List<ClipperLib.IntPoint>();
                foreach (Vector2 v in vertices2D)
                {
                    temp.Add(new ClipperLib.IntPoint(v.x / unit_width, v.y / unit_width));
                }
                subjectArray.Add(temp);
            }

            if (Math.Abs(w_width * w_height) > 0)
            {
                List<ClipperLib.IntPoint> temp = new List<ClipperLib.IntPoint>();
                foreach (Vector2 v in p_vertices2D)
                {
                    temp.Add(new ClipperLib.IntPoint(v.x / unit_width, v.y / unit_width));
                }
                clipArray.Add(temp);
            }
        }

        // Builds new outer and inner lists holding the same points before they are handed to
        // Clipper, and clipArray_Copy is also used afterwards for the footprint meshes.
        var subjectArray_Copy = new List<List<ClipperLib.IntPoint>>(subjectArray.Count);
        foreach (var list in subjectArray)
        {
            subjectArray_Copy.Add(new List<ClipperLib.IntPoint>(list.Count));
            foreach (var pt in list)
            {
                subjectArray_Copy[subjectArray_Copy.Count - 1].Add(pt);
            }
        }

        var clipArray_Copy = new List<List<ClipperLib.IntPoint>>(clipArray.Count);
        foreach (var list in clipArray)
        {
            clipArray_Copy.Add(new List<ClipperLib.IntPoint>(list.Count));
            foreach (var pt in list)
            {
                clipArray_Copy[clipArray_Copy.Count - 1].Add(pt);
            }
        }

        ClipperLib.PolyTree final_solution = new ClipperLib.PolyTree();
        {
            ClipperLib.Clipper cpr = new ClipperLib.Clipper();

            cpr.AddPaths(subjectArray_Copy, ClipperLib.PolyType.ptSubject, true);
            cpr.AddPaths(clipArray_Copy, ClipperLib.PolyType.ptClip, true);

            // The difference uses nonzero filling, so overlapping aisles merge, and any area
            // covered by any shelf footprint is removed from every aisle.
            bool didSucceed = cpr.Execute(ClipperLib.ClipType.ctDifference, final_solution,
                                          ClipperLib.PolyFillType.pftNonZero, ClipperLib.PolyFillType.pftNonZero);
        }

        // The single-shelf footprint object is hidden in floor mode, because each footprint gets
        // its own pooled object in subject_list.
        collisionObjectFilter.gameObject.SetActive(false);
        CreatePath(final_solution);
        CreatePaths(clipArray_Copy, subject_list);

        foreach (GameObject g in subject_list)
        {
            // Footprints are tinted green and aisles blue, the same colours UpdateCollision uses
            // for the non-colliding state.
            g.GetComponent<MeshRenderer>().material.color = new Color(0.2f, 1, 0.2f, 0.5f);
        }
        foreach (GameObject g in path_list)
        {
            g.GetComponent<MeshRenderer>().material.color = new Color(0.2f, 0.2f, 1f, 0.5f);
        }
    }

    /// <summary>
    /// Walks the tree depth first, starting each top-level node at layer 1.
    /// </summary>
    public void Print(ClipperLib.PolyTree node)
    {
        foreach (ClipperLib.PolyNode n in node.Childs)
        {
            Print(n, 1);
        }
    }

    /// <summary>
    /// For each node, builds a line indented by one tab per layer with its hole and open flags and
    /// its points scaled back to world units, then recurses with layer + 1.
    /// </summary>
    public void Print(ClipperLib.PolyNode node, int layer)
    {
        float unit_width = ConfigManager.GetData("store_unit_width").AsFloat;
        string temp = string.Empty;   
        string v_str = string.Empty;
        for (int i = 0; i < layer; ++i)
        {
            temp += "\t";
        }
        
        foreach (ClipperLib.IntPoint point in node.Contour)
        {
            v_str += "(" + point.X * unit_width + "," + point.Y * unit_width + ") - ";
        }
        temp += ("|_ IsHole : " + node.IsHole + " , IsOpen : " + node.IsOpen + " , Point : " + v_str);

        foreach (ClipperLib.PolyNode n in node.Childs)
        {
            Print(n, layer + 1);
        }
    }

    /// <summary>
    /// Keeps the pool in step with the polygon list one to one. It instantiates the missing
    /// objects, deactivates the surplus, and then rebuilds each active object's mesh.
    /// </summary>
    public void CreatePaths(List<List<ClipperLib.IntPoint>> solution, List<GameObject> list)
    {
        float unit_width = ConfigManager.GetData("store_unit_width").AsFloat;


        if (list.Count < solution.Count)
        {
            for (int i = list.Count; i < solution.Count; ++i)
            {
                list.Add(Instantiate(shelfPath, transform));
            }
        }
        else if (list.Count > solution.Count)
        {
            for (int i = solution.Count; i < list.Count; ++i)
            {
                list[i].SetActive(false);
            }
        }

        for (int i = 0; i < list.Count && i < solution.Count; ++i)
        {
            list[i].SetActive(true);

            List<Vector2> points = new List<Vector2>();

            foreach (ClipperLib.IntPoint point in solution[i])
            {
                points.Add(new Vector2(point.X * unit_width, point.Y * unit_width));
            }
            // An empty polygon would give the triangulator nothing to work on, so its object is
            // hidden instead.
            if (points.Count == 0)
            {
                list[i].SetActive(false);
            }
            else
            {
                list[i].GetComponent<MeshFilter>().mesh = CreateMesh(points.ToArray());
            }
        }
    }

    public void CreatePath(ClipperLib.PolyTree solution)
    {
        float unit_width = ConfigManager.GetData("store_unit_width").AsFloat;
        
        // Every path object is hidden first, so only slots written during this pass are visible.
        // Each top-level node starts at the returned index plus one.
        int index = -1;
        foreach (GameObject g in path_list)
        {
            g.SetActive(false);
        }
        foreach (ClipperLib.PolyNode node in solution.Childs)
        {
            index = CreatePath(node, index + 1);
        }
        
    }

    /// <summary>
    /// Grows the pool until slot index exists and deactivates every slot after it.
    /// </summary>
    private void InitPathObj(List<GameObject> _obj_list, int index)
    {
        while (_obj_list.Count <= index)
        {
            _obj_list.Add(Instantiate(shelfPath, transform));
        }
        if (_obj_list.Count > index)
        {
            for (int i = index + 1; i < _obj_list.Count; ++i)
            {
                _obj_list[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the index after the last slot it filled. Because callers pass that value plus one, a
    /// slot is skipped between groups. For example, a lone outer contour fills slot 0 and returns
    /// 1, so the next top-level node starts at slot 2, and slot 1 stays hidden.
    /// </summary>
    public int CreatePath(ClipperLib.PolyNode node, int index)
    {
        float unit_width = ConfigManager.GetData("store_unit_width").AsFloat;

        if (!node.IsHole)
        {
            // Even-odd simplification splits a self-intersecting contour into simple polygons, and
            // each polygon takes its own slot.
            List<List<ClipperLib.IntPoint>> points = ClipperLib.Clipper.SimplifyPolygon(node.Contour, ClipperLib.PolyFillType.pftEvenOdd);
            foreach (List<ClipperLib.IntPoint> contour in points)
            {
                InitPathObj(path_list, index);
                path_list[index].SetActive(true);

                List<Vector2> segments = new List<Vector2>();

                foreach (ClipperLib.IntPoint point in contour)
                {
                    segments.Add(new Vector2(point.X * unit_width, point.Y * unit_width));
                }

                // The same direct child holes are cut out of every simple polygon split from this
                // contour.
                List<Vector2[]> childHole = GetChildHole(node);
                path_list[index].GetComponent<MeshFilter>().mesh = CreateMesh(segments.ToArray(), childHole);
                ++index;
            }
        }

        // Holes produce no mesh themselves, but their children, which are outer contours nested
        // inside them, still get meshes through this recursion.
        foreach (ClipperLib.PolyNode n in node.Childs)
        {
            index = CreatePath(n, index + 1);
        }

        return index;
    }

    /// <summary>
    /// Collects only the direct children flagged as holes and converts them back to world units.
    /// Deeper descendants are left to the recursion in CreatePath.
    /// </summary>
    public List<Vector2[]> GetChildHole(ClipperLib.PolyNode node)
    {
        float unit_width = ConfigManager.GetData("store_unit_width").AsFloat;

        List<Vector2[]> result = new List<Vector2[]>();

        foreach (ClipperLib.PolyNode n in node.Childs)
        {
            if (n.IsHole)
            {
                List<Vector2> points = new List<Vector2>();
                foreach (ClipperLib.IntPoint point in n.Contour)
                {
                    points.Add(new Vector2(point.X * unit_width, point.Y * unit_width));
                }
                result.Add(points.ToArray());
            }
        }
        return result;
    }

    /// <summary>
    /// Colliding turns the footprint red and the aisle paths a muted red. Otherwise it restores
    /// green and blue. Objects in subject_list are not touched.
    /// </summary>
    public void UpdateCollision(bool bCollision)
    {
        if (bCollision)
        {
            collisionObjectRender.material.color = new Color(1, 0.2f, 0.2f, 0.5f);
            foreach (GameObject g in path_list)
            {
                g.GetComponent<MeshRenderer>().material.color = new Color(0.8f, 0.4f, 0.4f, 0.5f);
            }
        }
        else
        {
            collisionObjectRender.material.color = new Color(0.2f, 1, 0.2f, 0.5f);
            foreach (GameObject g in path_list)
            {
                g.GetComponent<MeshRenderer>().material.color = new Color(0.2f, 0.2f, 1f, 0.5f);
            }
        }
    }

    /// <summary>
    /// Triangulates an outline with optional holes into a mesh in the local XY plane. Any exception
    /// is logged, and null is returned, which callers assign directly as the mesh.
    /// </summary>
    public Mesh CreateMesh(Vector2[] vertices2D, List<Vector2[]> clip2D = null)
    {
        try
        {

            Polygon poly;
            if (clip2D == null)
                poly = new Polygon(vertices2D);
            else
            {
                Vector2[][] cvt_clip2D = clip2D.ToArray();
                poly = new Polygon(vertices2D, cvt_clip2D);
            }
            Triangulator tr = new Triangulator(poly);

            int[] indices = tr.Triangulate();

            // UVs are measured from the first polygon point and doubled. For example, with the
            // first point at (-2,-1), the point (2,1) gets UV (8,4).
            Vector2 Offset = poly.points[0];

            Vector3[] vertices = new Vector3[poly.numPoints];
            Vector2[] uvs = new Vector2[poly.numPoints];

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new Vector3(poly.points[i].x, poly.points[i].y, 0);
                uvs[i] = new Vector2((poly.points[i].x - Offset.x) * 2.0f, (poly.points[i].y - Offset.y) * 2.0f);
            }

            Mesh msh = new Mesh();
            msh.vertices = vertices;
            msh.uv = uvs;
            msh.triangles = indices;
            // Normals and bounds are recalculated after the triangles are set, so lighting and
            // culling use the new geometry.
            msh.RecalculateNormals();
            msh.RecalculateBounds();
            return msh;
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return null;
        }
    }
}
