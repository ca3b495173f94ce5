using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    /// <summary>
    /// Octree over collision triangles. Leaves hold up to 50 triangles and then split into eight
    /// equal halves, until the box edges are no larger than 1.
    /// </summary>
    public class SvOctTreeColl
    {
        private const int maxObjectsInNode = 50;
        private const float minSize = 1;    //size 1x1x1

        private int childNodes = 0;
        private BoundingBox nodeBoundingBox;
        private Vector3 sizeBox;
        private Vector3 sizeOver2;        //used to get position of eight new nodes
        private Vector3 moveRight;
        private Vector3 moveFront;
        private Vector3 moveUp;
        private SvOctTreeColl nodeLBL, nodeLBR, nodeLFL, nodeLFR;
        private SvOctTreeColl nodeUBL, nodeUBR, nodeUFL, nodeUFR;
        private bool isEndNode = true;        //endNode, leaf
        private List<SvTriangle> listTriangles = new List<SvTriangle>();

        //- - - - - - - - c o n s t r u c t o r   S t a r t ---------------------------------------------------------------
        public SvOctTreeColl(BoundingBox boundingBox)
        {
            childNodes = 0;
            isEndNode = true;
            nodeBoundingBox = boundingBox;
            sizeBox = nodeBoundingBox.Max - nodeBoundingBox.Min;
            sizeOver2 = sizeBox / 2f;
            moveRight = new Vector3(sizeOver2.X, 0, 0);
            moveFront = new Vector3(0, 0, sizeOver2.Z);
            moveUp = new Vector3(0, sizeOver2.Y, 0);
        }
        //- - - - - - - - c o n s t r u c t o r   E n d  -----------------------------------------------------------------

        //- - - - - - - - A d d C o l l i s i o n T r i a n g l e s  S t a r t ---------------------------------
        public void AddCollisionTriangles(List<SvTriangle> listTriangles)
        {
            foreach (SvTriangle triangle in listTriangles)
            {
                SvTriangle collTriangle = triangle;
                AddCollisionTriangle(ref collTriangle);
            }
        }
        /// <summary>
        /// A triangle goes to exactly one leaf, chosen by its origin only; triangles reaching past
        /// a leaf's box are covered later by CalOctTreeNodes refitting leaf boxes to their
        /// vertices.
        /// </summary>
        public void AddCollisionTriangle(ref SvTriangle collTriangle)
        {
            if (isEndNode)
            {
                listTriangles.Add(collTriangle);
                // Split happens on the 51st triangle. Once a box is 1x1x1 or smaller, a leaf keeps
                // growing without limit.
                if ((listTriangles.Count > maxObjectsInNode) && ((sizeBox.X > minSize) || 
                    (sizeBox.Y > minSize) || (sizeBox.Z > minSize)))
                {
                    CreateChildNodes();
                    foreach (SvTriangle triangle in listTriangles)
                    {
                        SvTriangle tri = triangle;
                        Distribute(ref tri);
                    }
                    // Set after redistribution: if it were set first, Distribute would still route
                    // correctly, but the leaf list keeps its triangles either way and is no longer
                    // used by queries once the node is an inner node.
                    isEndNode = false;
                }
                return;
            }
            Distribute(ref collTriangle);
        }
        //- - - - - - - - A d d C o l l i s i o n T r i a n g l e s  E n d  -----------------------------------------

        private void CreateChildNodes()     //create all eight childnodes
        {
            //lower back left node and bounding box
            nodeLBL = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min, nodeBoundingBox.Min + sizeOver2));
            //lower back right node and bounding box
            nodeLBR = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min + moveRight,
                                                    nodeBoundingBox.Min + moveRight + sizeOver2));
            //lower front left node and bounding box
            nodeLFL = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min + moveFront,
                                                nodeBoundingBox.Min + moveFront + sizeOver2));
            //lower front right node and bounding box
            nodeLFR = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min + moveFront + moveRight,
                                                nodeBoundingBox.Min + moveFront + moveRight + sizeOver2));
            //upper back left node and bounding box
            nodeUBL = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min + moveUp,
                                                    nodeBoundingBox.Min + moveUp + sizeOver2));
            //upper back right node and bounding box
            nodeUBR = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min + moveUp + moveRight,
                                                nodeBoundingBox.Min + moveUp + moveRight + sizeOver2));
            //upper front left node and bounding box
            nodeUFL = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min + moveUp + moveFront,
                                                nodeBoundingBox.Min + moveUp + moveFront + sizeOver2));
            //upper front right node and bounding box
            nodeUFR = new SvOctTreeColl(new BoundingBox(nodeBoundingBox.Min + moveUp + moveFront + moveRight,
                                                nodeBoundingBox.Min + moveUp + moveFront + moveRight + sizeOver2));
        }

        /// <summary>
        /// Picks a child by comparing the origin with the box midpoint on each axis; a value
        /// exactly on the midpoint goes to the upper, front or right child.
        /// </summary>
        private void Distribute(ref SvTriangle triangle)
        {
            if (triangle.origin.Y < nodeBoundingBox.Min.Y + moveUp.Y)   //lower, 0, spaceposition of lower nodes
            {
                if (triangle.origin.Z < nodeBoundingBox.Min.Z + moveFront.Z)    //back
                {
                    if (triangle.origin.X < nodeBoundingBox.Min.X + moveRight.X)    //left
                        nodeLBL.AddCollisionTriangle(ref triangle);
                    else nodeLBR.AddCollisionTriangle(ref triangle);    //right
                }
                else    //front
                    if (triangle.origin.X < nodeBoundingBox.Min.X + moveRight.X)    //left
                        nodeLFL.AddCollisionTriangle(ref triangle);
                    else nodeLFR.AddCollisionTriangle(ref triangle);    //right
            }
            else    //upper, spaceposition of upper nodes
            {
                if (triangle.origin.Z < nodeBoundingBox.Min.Z + moveFront.Z)    //back
                {
                    if (triangle.origin.X < nodeBoundingBox.Min.X + moveRight.X)    //left
                        nodeUBL.AddCollisionTriangle(ref triangle);
                    else nodeUBR.AddCollisionTriangle(ref triangle);    //right
                }
                else    //front
                    if (triangle.origin.X < nodeBoundingBox.Min.X + moveRight.X)    //left
                        nodeUFL.AddCollisionTriangle(ref triangle);
                    else nodeUFR.AddCollisionTriangle(ref triangle);    //right
            }
        }

        /// <summary>
        /// Call once after all triangles are added; it refits boxes bottom-up and returns the
        /// number of leaves. childNodes is accumulated, so a second call adds to the earlier count.
        /// </summary>
        public int CalOctTreeNodes()
        {
            if (isEndNode)      //leafNode so get boundingBox of all child objects
            {
                nodeBoundingBox = GetBoundingBox();
                return 1;
            }
            //more childnodes exist
            childNodes += nodeLBL.CalOctTreeNodes();
            childNodes += nodeLBR.CalOctTreeNodes();
            childNodes += nodeLFL.CalOctTreeNodes();
            childNodes += nodeLFR.CalOctTreeNodes();
            childNodes += nodeUBL.CalOctTreeNodes();
            childNodes += nodeUBR.CalOctTreeNodes();
            childNodes += nodeUFL.CalOctTreeNodes();
            childNodes += nodeUFR.CalOctTreeNodes();

            //Merge all childnode boundingboxes
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeLBL.GetBoundingBox());
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeLBR.GetBoundingBox());
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeLFL.GetBoundingBox());
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeLFR.GetBoundingBox());
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeUBL.GetBoundingBox());
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeUBR.GetBoundingBox());
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeUFL.GetBoundingBox());
            nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeUFR.GetBoundingBox());
            return childNodes;
        }

        /// <summary>
        /// Leaf with triangles: box recomputed from all vertices. Empty leaf or inner node: box
        /// returned unchanged.
        /// </summary>
        public BoundingBox GetBoundingBox()     //calc new boundingBox on EndNodes
        {
            if (isEndNode && listTriangles.Count > 0)
            {
                List<Vector3> vertexList = new List<Vector3>(listTriangles.Count * 3);
                foreach (SvTriangle triangle in listTriangles)
                {
                    vertexList.Add(triangle.GetPoint(0));
                    vertexList.Add(triangle.GetPoint(1));
                    vertexList.Add(triangle.GetPoint(2));
                }
                nodeBoundingBox = BoundingBox.CreateFromPoints(vertexList);
            }
            return nodeBoundingBox;
        }

        /// <summary>
        /// Appends triangles of all leaves whose boxes intersect checkBox, starting at
        /// triangleStartIndex; returns the index after the last written triangle. The array may be
        /// replaced by a larger one.
        /// </summary>
        public int GetNodeTriangleArray(ref BoundingBox checkBox, int triangleStartIndex, ref SvTriangle[] triangleArray)
        {   // get Triangle Array for Terrain
            int triangleCount = triangleStartIndex;
            GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
            return triangleCount;
        }
        internal void GetNodeTriangleArray(      //for terrain
                                ref BoundingBox checkBox, ref SvTriangle[] triangleArray, ref int triangleCount)
        {   // get Triangle Array for
            if (nodeBoundingBox.Intersects(checkBox))
            {
                if (isEndNode)        //end
                {
                    // Grows to exactly what this leaf needs: with Length 100, count 95 and 10
                    // triangles, the new array has 110 slots.
                    if ((triangleArray.Length - triangleCount) < listTriangles.Count)
                    {
                        SvTriangle[] triangleArrayTemp = new SvTriangle[triangleArray.Length + listTriangles.Count];
                        triangleArray.CopyTo(triangleArrayTemp, 0);
                        triangleArray = triangleArrayTemp;
                    }

                    foreach (SvTriangle triangle in listTriangles)
                    {
                        triangleArray[triangleCount] = triangle;
                        triangleCount++;
                    }
                } else {    //more childnodes exist
                    nodeLBL.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                    nodeLBR.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                    nodeLFL.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                    nodeLFR.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                    nodeUBL.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                    nodeUBR.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                    nodeUFL.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                    nodeUFR.GetNodeTriangleArray(ref checkBox, ref triangleArray, ref triangleCount);
                }
            }
        }
    }
}
