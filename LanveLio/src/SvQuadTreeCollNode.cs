/*
 * Builds a quadtree over the XZ plane for mesh-triangle collision objects and returns those whose
 * node bounds touch a query box. Objects are first collected in the root with
 * AddCollisionObject(s). CalQuadTreeNodes(true) then splits nodes recursively, hands objects to
 * children by position and merges bounds upward. GetGameCollisionArray walks the built tree and
 * copies the objects of each intersected leaf into an array sized by the root.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    public class SvQuadTreeCollNode
    {
        /// <summary>
        /// A node splits only when it holds more than 10 objects and its width or depth still
        /// exceeds 10.
        /// </summary>
        private const int maxObjectsInNode = 10;
        private const float minSize = 10f;

        /// <summary>
        /// X and Z are the back-left corner, and the node covers X to X+width and Z to Z+depth.
        /// </summary>
        private float X, Z;
        private float width, depth;
        private bool isEndNode;
        private List<NorroFenCollisionObject> collObjectList = new List<NorroFenCollisionObject>();
        private BoundingBox nodeBoundingBox;

        private SvQuadTreeCollNode nodeBL, nodeBR, nodeFL, nodeFR;

        /// <summary>
        /// Static, so one counter is shared by all trees, and each constructor resets it to zero.
        /// </summary>
        public static int NodesChecked = 0;
        /// <summary>
        /// Only the root resizes this, in CalQuadTreeNodes(true), to the object count plus one;
        /// child nodes keep the one-element array.
        /// </summary>
        NorroFenCollisionObject[] collArray;

        #region SvQuadTreeCollNode
        public SvQuadTreeCollNode(float X, float Z, float width, float depth)
        {
            this.X = X; this.Z = Z;
            this.width = width; this.depth = depth;
            isEndNode = true;
            nodeBoundingBox = new BoundingBox();
            collObjectList.Clear();
            NodesChecked = 0;
            collArray = new NorroFenCollisionObject[1];
        }
        public void AddCollisionObjects(List<NorroFenCollisionObject> listCollision)
        {
            foreach(NorroFenCollisionObject triangle in listCollision)
            {
                AddCollisionObject(triangle);
            }
        }
        public void AddCollisionObject(NorroFenCollisionObject collObject)
        {
            // Objects of any other collision type are ignored and never enter the tree.
            if (collObject.collisionType == COLLISION_TYPE.MESH_TRIANGLES)    //Mesh Model
                collObjectList.Add(collObject);
        }

        public void CalQuadTreeNodes(bool topNode)
        {
            if (topNode)
            {
                collArray = new NorroFenCollisionObject[collObjectList.Count + 1];
            }
            // Example: 40 objects in a 100 by 100 node split into four 50 by 50 children. A child
            // holding more than 10 objects splits again until its width and depth reach 10 or
            // below.
            if ((collObjectList.Count > maxObjectsInNode) && ((width > minSize) || (depth > minSize)))
            {
                nodeBL = new SvQuadTreeCollNode(X, Z, width / 2, depth / 2);   //Back, Left
                nodeBR = new SvQuadTreeCollNode(X + (width / 2), Z, width / 2, depth / 2);     //Back, Right
                nodeFL = new SvQuadTreeCollNode(X, Z + (depth / 2), width / 2, depth / 2);     //Font, Left
                nodeFR = new SvQuadTreeCollNode(X + (width / 2), Z + (depth / 2), width / 2, depth / 2);    //Font, Right

                foreach (NorroFenCollisionObject obj in collObjectList)
                {
                    // Ranges are half-open, so a position exactly on a midline goes to the right
                    // or front child. Positions outside this node's X or Z range are added to no
                    // child.
                    if ((obj.position.X >= X) && (obj.position.X < (X + width / 2)))
                        if ((obj.position.Z >= Z) && (obj.position.Z < (Z + depth / 2)))
                            nodeBL.AddCollisionObject(obj);
                        else if ((obj.position.Z >= Z + depth / 2) && (obj.position.Z < (Z + depth)))
                            nodeFL.AddCollisionObject(obj);
                        else
                            continue;
                    if ((obj.position.X >= X + width / 2) && (obj.position.X < (X + width)))
                        if ((obj.position.Z >= Z) && (obj.position.Z < (Z + depth / 2)))
                            nodeBR.AddCollisionObject(obj);
                        else if ((obj.position.Z >= Z + depth / 2) && (obj.position.Z < (Z + depth)))
                            nodeFR.AddCollisionObject(obj);
                        else
                            continue;
                }
                // Each child is fully built before its box is merged, so the box read here is
                // final.
                isEndNode = false;
                nodeBL.CalQuadTreeNodes(false);
                nodeBR.CalQuadTreeNodes(false);
                nodeFL.CalQuadTreeNodes(false);
                nodeFR.CalQuadTreeNodes(false);
                // Interior bounds are the union of the four child boxes, letting a query skip
                // whole subtrees they do not touch.
                nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeBL.GetBoundingBox());
                nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeBR.GetBoundingBox());
                nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeFL.GetBoundingBox());
                nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, nodeFR.GetBoundingBox());
                return;
            }
            nodeBoundingBox = GetBoundingBox();
        }
        public BoundingBox GetBoundingBox()     //calc new boundingBox on EndNodes
        {
            // Leaf bounds grow from each object's own boundingBox rather than its position, so
            // they can reach beyond the node's XZ cell.
            if (isEndNode)
            {
                foreach (NorroFenCollisionObject levelColl in collObjectList)
                {
                    nodeBoundingBox = BoundingBox.CreateMerged(nodeBoundingBox, levelColl.boundingBox);
                }
            }
            return nodeBoundingBox;
        }
        
        public int GetGameCollisionArray(ref BoundingBox checkBox, ref NorroFenCollisionObject[] collArray)
        {
            int collCount = 0;
            // When the caller's array is shorter than the root's, the tree's own array is handed
            // back through ref, so later calls may share it.
            if (collArray.Length < this.collArray.Length)
                collArray = this.collArray; //if array too small use quadtree own of right size
            GetGameCollisionArray(ref checkBox, ref collArray, ref collCount);
            return collCount;
        }
        internal void GetGameCollisionArray(ref BoundingBox checkBox, ref NorroFenCollisionObject[] collArray, ref int collCount)           //internal used funtion, called from GetGameCollisionArray
        {
            if (nodeBoundingBox.Intersects(checkBox))
            {
                // Only leaves return objects. After a split, the node's collObjectList still holds
                // its objects, but they are no longer returned. collCount is shared by ref across
                // the whole recursion.
                if (isEndNode)        //end
                {
                    foreach (NorroFenCollisionObject levelColl in collObjectList)
                    {
                        collArray[collCount] = levelColl;
                        collCount++;
                    }
                }
                else    //more childnodes exist
                {
                    nodeBL.GetGameCollisionArray(ref checkBox, ref collArray, ref collCount);
                    nodeBR.GetGameCollisionArray(ref checkBox, ref collArray, ref collCount);
                    nodeFL.GetGameCollisionArray(ref checkBox, ref collArray, ref collCount);
                    nodeFR.GetGameCollisionArray(ref checkBox, ref collArray, ref collCount);
                }
            }
        }
        #endregion
    }
}
