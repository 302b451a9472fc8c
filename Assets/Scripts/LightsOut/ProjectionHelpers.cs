using System;
using LightsOut;
using UnityEngine;

namespace LightsOut
{
    public static class ProjectionHelpers
    {
        /// <summary>
        /// Area.Position is in cells, scaled by areaSize to world units. Only the transform's x and
        /// y are used. Because the test is strict, a circle only touching an edge is outside.
        /// </summary>
        public static bool IsLightSourceInArea(LightSource light, float areaSize, LightingManager.Area area)
        {
            //https://stackoverflow.com/questions/401847/circle-rectangle-collision-detection-intersection
            float cX, cY, aX, aY, aW, aH;
            cX = light.transform.position.x;
            cY = light.transform.position.y;
            aX = area.Position.x * areaSize;
            aY = area.Position.y * areaSize;
            aW = areaSize;
            aH = areaSize;
            float max, min, dx, dy;
            // Clamping gives the nearest rect point: aX 0, aW 4, cX 6 gives 4, so dx is 2.
            max = Mathf.Max(aX, Mathf.Min(cX, aX + aW));
            min = cX - max;
            dx = min;
            max = Mathf.Max(aY, Mathf.Min(cY, aY + aH));
            min = cY - max;
            dy = min;
            return dx*dx + dy*dy < light.radius*light.radius;
        }

        /// <summary>
        /// Expects non-negative rectWidth and rectHeight.
        /// </summary>
        public static bool IsCircleInRect(Vector2 center, float radius, float rectX, float rectY, float rectWidth, float rectHeight)
        {
            //https://stackoverflow.com/questions/401847/circle-rectangle-collision-detection-intersection
            float cX, cY, aX, aY, aW, aH;
            cX = center.x;
            cY = center.y;
            aX = rectX;
            aY = rectY;
            aW = rectWidth;
            aH = rectHeight;
            float max, min, dx, dy;
            max = Mathf.Max(aX, Mathf.Min(cX, aX + aW));
            min = cX - max;
            dx = min;
            max = Mathf.Max(aY, Mathf.Min(cY, aY + aH));
            min = cY - max;
            dy = min;
            return dx*dx + dy*dy < radius*radius;
        }

        public static bool IsCorrectSideOfSurface(Vector2 point, LightingManager.Surface surface)
        {
            //Check if a point is on the correct side of a surface. The correct side is the "behind" part of it
            //(the side that the light can't be on).
            if(surface.P1.x == surface.P2.x)
            {
                //Vertical wall
                if(surface.P1.y < surface.P2.y)
                {
                    //Surface is like this |
                    //Correct side is to the left
                    return point.x < surface.P1.x;
                }
                else
                {
                    //Surface is like this |
                    //Correct side is to the right
                    return point.x > surface.P1.x;
                }
            }
            else if(surface.P1.y == surface.P2.y)
            {
                //Horizontal wall
                if(surface.P1.x < surface.P2.x)
                {
                    //Surface is like this:
                    // _
                    //Correct side is to the bottom
                    return point.y > surface.P1.y; 
                }
                else
                {
                    //Surface is like this: _
                    //                        |
                    //Correct side is to the top
                    return point.y < surface.P1.y;
                }
            }
            else
            {
                //For actual surfaces, we use a much trickier formula.
                Vector2 surfaceStep = surface.P2;
                Vector2 p1 = surface.P1;
                surfaceStep.x -= p1.x;
                surfaceStep.y -= p1.y; //Step to travel along the surface by
                // Sign of the 2D cross product: positive when the point lies left of P1 to P2.
                // Example: P1 (0,0), P2 (1,1), point (0,1) gives 1. A point on the line returns
                // false.
                Vector2 toCheckStep = new Vector2(point.x - p1.x, point.y - p1.y);
                //Super cool formula, I am sure you can find tons of explanations on this everywhere.
                return (surfaceStep.x * toCheckStep.y - surfaceStep.y * toCheckStep.x) > 0;
            }
        }

        /// <summary>
        /// Treats the surface as an infinite line, not a segment, so a light beyond either end
        /// still counts. Touching counts, and P1 equal to P2 returns true. Example: light at
        /// origin, radius 1, surface (-1,2) to (1,2): dr is 2, D is -4, 4 - 16 &lt; 0, so false.
        /// </summary>
        public static bool SurfaceIntersectsLight(LightSource light, LightingManager.Surface surface)
        {
            //Surface line-circle intersection is about
            //the one thing I'm proud to say I invented, although I am very sure it is a known thing.
            //Basically we move the circle by -lightSource.position, such that the origin (0, 0)
            //is on the center of the circle, and then use a vector "projection" to
            //find the distance between (0, 0) and the line, finally we compare said distance
            //to the radius to find whether they intersect.


            Vector2 o = light.position;
            float r = light.radius;
            Vector2 s1 = surface.P1;
            Vector2 s2 = surface.P2;

            // D measures distance from the origin, so both ends are shifted by the light centre
            // first.
            s1.x -= o.x;
            s1.y -= o.y;
            s2.x -= o.x;
            s2.y -= o.y;
            float dX = s2.x - s1.x;
            float dY = s2.y - s1.y;
            //Lenght of the surface
            float dr = (float)Math.Sqrt(dX * dX + dY * dY);
            //Projection
            float D = s1.x*s2.y - s2.x*s1.y;

            //This is a very elegant way of finding if there is intersection.
            if(r*r*dr*dr - D*D < 0)
                return false;
            return true;
        }
    }
}
