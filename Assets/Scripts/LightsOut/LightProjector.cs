/*
 * Builds each light's shadow mesh from the surfaces around it, once per frame. ProjectLights
 * clears every area's highlight flag. For each on-screen light it then walks the grid cells within
 * the light's radius, highlights the cells the light's circle reaches, and projects those cells'
 * static surfaces into the light's vertex and triangle arrays. It then projects the manager's
 * dynamic surfaces and uploads the arrays to the light's mesh. Shadow quads are written through
 * two static cursors that are reset for every light. A shared counter keeps a static surface
 * listed in several cells from being projected twice for the same light.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static LightsOut.LightingManager;

namespace LightsOut
{
    public static class LightProjector
    {
        #region Internal Properties
        /// <summary>
        /// Next free slot in the current light's verts and tris; valid only during one light's
        /// pass.
        /// </summary>
        static int vertIndex;
        static int triIndex;
        #endregion

        #region Methods
        /// <summary>
        /// Advanced once per projected light, so a Surface whose handleCounter equals it was
        /// already handled for this light.
        /// </summary>
        internal static int handledCounter = int.MinValue;
        public static void ProjectLights(LightingManager manager)
        {
            // Flags are cleared up front so only areas touched by an on-screen light this frame
            // stay highlighted.
            foreach (var area in manager.areas)
            {
                area.Value.highlighted = false;
            }

            for (int i = 0; i < manager.lightSources.Count; i++)
            {
                var light = manager.lightSources[i];
                light.position = light.transform.position;

                if (!light.IsOnScreen())
                {
                    continue;
                }

                vertIndex = triIndex = 0;

                var lightAreaPos = manager.GetGridPosition(light.transform.position);

                // Half-width of the cell window in cells; radius 2.5 with AreaSize 1 gives 3, a 7
                // by 7 window around the light's cell.
                int range = Mathf.CeilToInt(light.radius / manager.AreaSize);

                var lightPos = light.transform.position;

                for (int j = -range; j <= range; j++)
                {
                    for (int k = -range; k <= range; k++)
                    {
                        if (!ProjectionHelpers.IsCircleInRect(lightPos, light.radius, (lightAreaPos.x + k) * manager.AreaSize, (lightAreaPos.y + j) * manager.AreaSize, manager.AreaSize, manager.AreaSize))
                        {
                            continue;
                        }
                        // With create false, cells that were never given a surface return null and
                        // are skipped instead of being allocated.
                        var area = manager.GetAreaAt(lightAreaPos.x + k, lightAreaPos.y + j, false);

                        if (area == null)
                        {
                            continue;
                        }

                        area.highlighted = true;
                        area.highlightColor = light.highlightedColor;
                        ProjectLightOnSurfaces(lightPos, light, area.Surfaces, false);
                    }
                }

                // Slots left over from a larger earlier frame are zeroed, so their old triangles
                // collapse to points.
                for (int j = vertIndex; j < light.verts.Length; j++)
                {
                    light.verts[j] = Vector2.zero;
                }

                ProjectLightOnSurfaces(lightPos, light, manager.dynamicSurfaces, true);

                light.mesh.vertices = light.verts;
                light.mesh.triangles = light.tris;

                // Each light gets three consecutive orders (mask, projection, sprite), so light 2
                // uses 6, 7 and 8 and lights never interleave.
                light.mask.sortingOrder = i * 3;
                light.projection.sortingOrder = i * 3 + 1;
                light.sprite.sortingOrder = i * 3 + 2;

                // Mesh vertices are world positions, so the projection object is kept at the
                // origin.
                light.projection.transform.position = Vector3.zero;

                light.mesh.RecalculateBounds();

                handledCounter++;
            }
        }

        static void ProjectLightOnSurfaces(Vector2 position, LightSource light, List<Surface> surfaces, bool dynamic)
        {
            if (!dynamic)
            {
                for (int i = 0; i < surfaces.Count; i++)
                {
                    var surf = surfaces[i];

                    if (!surf.enabled)
                    {
                        continue;
                    }

                    // A static surface can sit in several cells of the window; the stamp below
                    // lets only the first visit project it.
                    if (surf.handleCounter == handledCounter)
                    {
                        continue;
                    }
                    // Downward lights skip surfaces lying wholly above them.
                    if (light.downward && surf.P1.y > position.y && surf.P2.y > position.y)
                    {
                        continue;
                    }

                    if (!ProjectionHelpers.IsCorrectSideOfSurface(position, surf))
                    {
                        continue;
                    }

                    surf.handleCounter = handledCounter;

                    ProjectLightOnSurface(position, light, surf);
                }
            }
            else
            {
                for (int i = 0; i < surfaces.Count; i++)
                {
                    var surf = surfaces[i];

                    if (!surf.enabled)
                    {
                        continue;
                    }
                    if (light.downward && surf.P1.y > position.y && surf.P2.y > position.y)
                    {
                        continue;
                    }
                    if (!ProjectionHelpers.IsCorrectSideOfSurface(position, surf))
                    {
                        continue;
                    }

                    ProjectLightOnSurface(position, light, surf);
                }
            }
        }


        /// <summary>
        /// Skips surfaces with both endpoints beyond the capped radius or that fail the
        /// intersection test, then adds a quad from the surface edge out to the two projected
        /// endpoints.
        /// </summary>
        static void ProjectLightOnSurface(Vector2 position, LightSource light, Surface surface)
        {
            float lightRadius = light.radius;
            // The endpoint distance test uses the radius capped at 1.32.
            if (light.radius > 1.32f)
            {
                lightRadius = 1.32f;
            }

            if (Vector2.Distance(position, surface.P1) > lightRadius && Vector2.Distance(position, surface.P2) > lightRadius)
            {
                return;
            }

            if (!ProjectionHelpers.SurfaceIntersectsLight(light, surface))
            {
                return;
            }

            var p1Proj = ProjectLightOnPoint(position, light, surface.P1);
            var p2Proj = ProjectLightOnPoint(position, light, surface.P2);

            AddQuad(light, surface.P1, p1Proj, p2Proj, surface.P2);
        }

        /// <summary>
        /// Writes the quad as triangles (v0, v1, v3) and (v1, v2, v3), then advances vertIndex by 4
        /// and triIndex by 6.
        /// </summary>
        static void AddQuad(LightSource light, Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            light.verts[vertIndex] = p1;
            light.verts[vertIndex + 1] = p2;
            light.verts[vertIndex + 2] = p3;
            light.verts[vertIndex + 3] = p4;

            light.tris[triIndex] = vertIndex;
            light.tris[triIndex + 1] = vertIndex + 1;
            light.tris[triIndex + 2] = vertIndex + 3;
            light.tris[triIndex + 3] = vertIndex + 1;
            light.tris[triIndex + 4] = vertIndex + 2;
            light.tris[triIndex + 5] = vertIndex + 3;

            vertIndex += 4;
            triIndex += 6;

            // Growing after the write by 5 quads (20 vertices, 30 indices) keeps room for the next
            // quad; the arrays start at 15 quads.
            if (vertIndex >= light.verts.Length)
            {
                Array.Resize(ref light.verts, light.verts.Length + 20);
                Array.Resize(ref light.tris, light.tris.Length + 30);
            }
        }

        /// <summary>
        /// Pushes p along the ray from the light to 100 times the radius away; a light at (0,0)
        /// with radius 2 sends (3,4) to (120,160).
        /// </summary>
        static Vector2 ProjectLightOnPoint(Vector2 point, LightSource light, Vector2 p)
        {
            float lightRadius = light.radius;

            Vector2 result = new Vector2(p.x - point.x, p.y - point.y);

            var magntiue = Mathf.Sqrt(result.x * result.x + result.y * result.y);

            result.x /= magntiue;
            result.y /= magntiue;

            result.x = result.x * lightRadius * 100 + point.x;
            result.y = result.y * lightRadius * 100 + point.y;

            return result;
        }
        #endregion

    }
}
