using System;
using System.Collections.Generic;

#if !NETFX_CORE
using Microsoft.Xna.Framework.Net;
#endif

using Microsoft.Xna.Framework;
using LanveLio;

namespace NorroFenPlayLibrary
{
    public class SvTrackPoints : NorroFenLib
    {
        public List<SvTrackPoint> trackPointList = new List<SvTrackPoint>();
        public int trackIndex;
        SvTrackPoint prevTrackPoint;
        SvTrackPoint currTrackPoint;
        Vector3 moveVector;
        float totalDist;
        float currDist;

        public void CreateBlackBirdTrack(float startRadius, float trackHeight, int trackPointCount)
        {
            float passRadiusRatio = 0.2f;

            trackPointList.Clear();
            trackIndex = 0;

            //회전방향
            int direction = random.Next(2) * 2 - 1;

            float topAngle = (float)random.NextDouble() * MathHelper.Pi * 2;

            Vector3 initPoint1 = Vector3.Zero;
            initPoint1.X += (float)Math.Cos(topAngle) * startRadius;
            initPoint1.Z += (float)Math.Sin(topAngle) * startRadius;
            initPoint1.Y = 0;

            Vector3 initPoint0 = initPoint1 * 2;

            Vector3 initPoint2 = Vector3.Zero;
            initPoint2.X += (float)Math.Cos(topAngle) * startRadius * passRadiusRatio;
            initPoint2.Z += (float)Math.Sin(topAngle) * startRadius * passRadiusRatio;
            initPoint2.Y = trackHeight;

            topAngle = topAngle + (MathHelper.PiOver2 + (float)random.NextDouble() * MathHelper.PiOver4) * direction;

            Vector3 initPoint4 = Vector3.Zero;
            initPoint4.X += (float)Math.Cos(topAngle) * startRadius;
            initPoint4.Z += (float)Math.Sin(topAngle) * startRadius;
            initPoint4.Y = 0;

            Vector3 initPoint5 = initPoint4 * 2;

            Vector3 initPoint3 = Vector3.Zero;
            initPoint3.X += (float)Math.Cos(topAngle) * startRadius * passRadiusRatio;
            initPoint3.Z += (float)Math.Sin(topAngle) * startRadius * passRadiusRatio;
            initPoint3.Y = trackHeight;

            CreateCatmullRomTrack(ref initPoint0, ref initPoint1, ref initPoint2, ref initPoint3, trackPointCount);
            CreateCatmullRomTrack(ref initPoint1, ref initPoint2, ref initPoint3, ref initPoint4, trackPointCount);
            CreateCatmullRomTrack(ref initPoint2, ref initPoint3, ref initPoint4, ref initPoint5, trackPointCount);

            CalculateNormalsTangents();
        }

        public void CreateJetPlaneTrack(float trackWidth, float trackDepth, ref Vector3 mapCenterPos, float trackHeight, float centerSize, float maxRadius, int trackPointCount)
        {
            float angle1 = (float)random.NextDouble() * MathHelper.Pi * 2;

            Vector3 initPoint1 = Vector3.Zero;
            initPoint1.X += (float)Math.Cos(angle1) * trackWidth * 0.5f;
            initPoint1.Z += (float)Math.Sin(angle1) * trackDepth * 0.5f;
            initPoint1.Y += trackHeight * 0.8f;
            Vector3 initPoint0 = new Vector3(-initPoint1.X, initPoint1.Y, -initPoint1.Z);

            float centerRadius = centerSize * 0.5f;
            angle1 += (float)random.NextDouble() * maxRadius * 2 - maxRadius;
            Vector3 initPoint2 = Vector3.Zero;
            initPoint2.X += (float)Math.Cos(angle1) * centerRadius * 0.5f;
            initPoint2.Z += (float)Math.Sin(angle1) * centerRadius * 0.5f;
            initPoint2.Y += trackHeight;
            Vector3 initPoint3 = new Vector3(-initPoint2.X, initPoint2.Y, -initPoint2.Z);

            initPoint0 += mapCenterPos;
            initPoint1 += mapCenterPos;
            initPoint2 += mapCenterPos;
            initPoint3 += mapCenterPos;

            trackPointList.Clear();
            trackIndex = 0;

            Vector3 point0 = initPoint1 + (initPoint1 - initPoint2);
            point0.Y = 0;

            Vector3 point1 = initPoint1 + (initPoint1 - initPoint2) * 0.1f;
            Vector3 point2 = initPoint0 + (initPoint0 - initPoint3) * 0.1f;

            Vector3 point3 = initPoint0 + (initPoint0 - initPoint3);
            point3.Y = 0;

            CreateLineTrack(ref point0, ref point1, trackPointCount);
            CreateCatmullRomTrack(ref point1, ref initPoint1, ref initPoint2, ref initPoint3, trackPointCount);
            CreateCatmullRomTrack(ref initPoint1, ref initPoint2, ref initPoint3, ref initPoint0, trackPointCount);
            CreateCatmullRomTrack(ref initPoint2, ref initPoint3, ref initPoint0, ref point2, trackPointCount);
            CreateLineTrack(ref point2, ref point3, trackPointCount);

            CalculateNormalsTangents();
        }

        public void CreateDronePlaneTrack(float startRadius, ref Vector3 mapCenterPos, float trackHeight, float innerRadius, int trackPointCount)
        {
            trackPointList.Clear();
            trackIndex = 0;

            //회전방향
            int direction = random.Next(2) * 2 - 1;

            float angle = (float)random.NextDouble() * MathHelper.Pi * 2;

            Vector3 initPoint1 = Vector3.Zero;
            initPoint1.X += (float)Math.Cos(angle) * startRadius;
            initPoint1.Z += (float)Math.Sin(angle) * startRadius;
            initPoint1.Y = 0;

            Vector3 centerPos = mapCenterPos;
            Vector3 backVector = initPoint1;
            backVector.Normalize();

            angle += 67.5f * MathHelper.Pi / 180.0f * direction;
            innerRadius += ((float)random.NextDouble() - 0.6f) * innerRadius;

            Vector3 initPoint2 = mapCenterPos;
            initPoint2.X += (float)Math.Cos(angle) * innerRadius;
            initPoint2.Z += (float)Math.Sin(angle) * innerRadius;
            initPoint2.Y += trackHeight;

            Vector3 initPoint3 = initPoint2;
            Vector3 prevPoint = Vector3.Zero;
            float ringSize = (2 + (float)random.NextDouble() * 1) * MathHelper.Pi * 2;

            CreateLineTrack(ref initPoint1, ref initPoint2, trackPointCount);

            for (float addRingSize = 0; addRingSize < ringSize; addRingSize += MathHelper.ToRadians(10))
            {
                prevPoint = initPoint3;

                angle += MathHelper.ToRadians(10) * direction;
                centerPos.Y = initPoint3.Y;
                initPoint3 = centerPos;

                initPoint3.X += (float)Math.Cos(angle) * innerRadius;
                initPoint3.Z += (float)Math.Sin(angle) * innerRadius;
                initPoint3.Y -= 0.1f;

                CreatePointTrack(ref initPoint3);

                centerPos += backVector * 0.2f;
            }

            prevPoint = initPoint3 - prevPoint;
            initPoint3 += prevPoint;
            initPoint3.Y -= 0.3f;
            prevPoint.Normalize();
            prevPoint *= startRadius;
            prevPoint.Y = 0;

            CreateLineTrack(ref initPoint3, ref prevPoint, trackPointCount);

            CalculateNormalsTangents();
        }

        public void CreateSpaceShipAlienTrack(ref Vector3 spaceShipBigPos, float spaceShipBigAngle, ref Vector3 mapCenterPos, float trackHeight, float startRadius, float endRadius, int trackPointCount)
        {
            trackPointList.Clear();
            trackIndex = 0;

            float ringSize = MathHelper.Pi * 2 * (1 + random.Next(3));

            int direction = random.Next(2) * 2 - 1;
            float angle = spaceShipBigAngle + MathHelper.Pi + MathHelper.ToRadians(90) * direction;

            startRadius += (float)random.NextDouble() * 10;
            endRadius += (float)random.NextDouble() * 5;

            float heightRatio = 0.5f;

            Vector3 ringDriftDirection = Vector3.Zero;
            ringDriftDirection.X += (float)Math.Cos(angle) * endRadius * 0.5f;
            ringDriftDirection.Z += (float)Math.Sin(angle) * endRadius * 0.5f;
            ringDriftDirection.Normalize();

            Vector3 trackPoint1 = spaceShipBigPos;
            trackPoint1.Y += 15;

            Vector3 trackPoint2 = spaceShipBigPos;
            trackPoint2.Y += 10;

            Vector3 trackPoint3 = trackPoint2;
            trackPoint3.Y -= 10;

            Vector3 trackPoint4 = mapCenterPos;
            trackPoint4.X += (float)random.NextDouble() * 30 - 15;
            trackPoint4.Z += (float)random.NextDouble() * 30 - 15;
            trackPoint4.Y += trackHeight;

            Vector3 trackPoint5 = trackPoint4;
            trackPoint5.X += (float)Math.Cos(angle) * startRadius;
            trackPoint5.Z += (float)Math.Sin(angle) * startRadius * heightRatio;

            Vector3 trackPoint0 = trackPoint4;
            trackPoint0.X += (float)Math.Cos(angle + MathHelper.ToRadians(45) * direction) * startRadius;
            trackPoint0.Z += (float)Math.Sin(angle + MathHelper.ToRadians(45) * direction) * startRadius * heightRatio;
            trackPoint0.Y += 0.01f;

            CreateCatmullRomTrack(ref trackPoint1, ref trackPoint2, ref trackPoint3, ref trackPoint4, trackPointCount);
            CreateCatmullRomTrack(ref trackPoint2, ref trackPoint3, ref trackPoint4, ref trackPoint5, trackPointCount);
            CreateCatmullRomTrack(ref trackPoint3, ref trackPoint4, ref trackPoint5, ref trackPoint0, trackPointCount);

            for (float addRingSize = 0; addRingSize < ringSize; addRingSize += MathHelper.ToRadians(10))
            {
                trackPoint0 = trackPoint5;

                angle += MathHelper.ToRadians(10) * direction;
                trackPoint5 = trackPoint4;
                trackPoint5.X += (float)Math.Cos(angle) * startRadius;
                trackPoint5.Z += (float)Math.Sin(angle) * startRadius * heightRatio;
                trackPoint5.Y += 0.01f;

                trackPoint4.Y = trackPoint5.Y;

                CreatePointTrack(ref trackPoint5);

                startRadius = MathHelper.Lerp(startRadius, endRadius, 0.05f);
                trackPoint4 += ringDriftDirection * 0.2f;
            }

            CalculateNormalsTangents();
        }

        private void CalculateNormalsTangents()
        {
            SvTrackPoint trackPoint;

            trackPoint = trackPointList[0];
            trackPoint.tangent = trackPointList[1].position - trackPoint.position;
            trackPoint.tangent.Normalize();

            if (trackPoint.tangent == Vector3.Down)
            {
                trackPoint.normal = -trackPoint.position;
                trackPoint.normal.Y = 0;
                trackPoint.normal.Normalize();
            }
            else
            {
                trackPoint.normal = Vector3.Up;
            }
            trackPointList[0] = trackPoint;

            trackPoint = trackPointList[trackPointList.Count - 1];
            trackPoint.tangent = trackPoint.position - trackPointList[trackPointList.Count - 2].position;
            trackPoint.tangent.Normalize();

            if (trackPoint.tangent == Vector3.Down)
            {
                trackPoint.normal = -trackPoint.position;
                trackPoint.normal.Y = 0;
                trackPoint.normal.Normalize();
            }
            else
            {
                trackPoint.normal = Vector3.Up;
            }
            trackPointList[trackPointList.Count - 1] = trackPoint;

            for (int n = 1; n < trackPointList.Count - 1; n++)
            {
                trackPoint = trackPointList[n];
                trackPoint.tangent = trackPoint.position - trackPointList[n - 1].position;
                trackPoint.tangent.Normalize();
                trackPoint.normal = trackPointList[n + 1].position - trackPoint.position;
                trackPoint.normal.Normalize();

                trackPoint.tangent += trackPoint.normal;
                trackPoint.tangent *= 0.5f;
                trackPoint.tangent.Normalize();

                if (trackPoint.tangent == Vector3.Down)
                {
                    trackPoint.normal = -trackPoint.position;
                    trackPoint.normal.Y = 0;
                    trackPoint.normal.Normalize();
                }
                else
                {
                    trackPoint.normal = Vector3.Up;
                }

                trackPointList[n] = trackPoint;
            }

            for (int n = 1; n < trackPointList.Count - 1; n++)
            {
                trackPoint = trackPointList[n];

                Vector3 prevTangent = trackPointList[n - 1].tangent;
                Vector3 nextTangent = trackPointList[n + 1].tangent;
                prevTangent.Y = 0;
                prevTangent.Normalize();
                nextTangent.Y = 0;
                nextTangent.Normalize();

                float dir = Vector3.Dot(prevTangent, nextTangent);

                if (dir != 1)
                {
                    if (Vector3.Cross(prevTangent, nextTangent).Y > 0)
                    {
                        trackPoint.normal.X = (1 - dir) * -10;
                    }
                    else
                    {
                        trackPoint.normal.X = (1 - dir) * 10;
                    }
                    trackPoint.normal.Normalize();
                    trackPointList[n] = trackPoint;
                }
            }
        }

        /// <summary>
        /// 트랙 포인트복사(위치는 상대좌표)
        /// </summary>
        /// <param name="trackPoints"></param>
        /// <param name="relativePos"></param>
        public void CopyTrackWidthRelativePos(SvTrackPoints trackPoints, Vector3 relativePos)
        {
            Vector3 normalv = trackPoints.trackPointList[0].tangent;
            normalv.Y = 0;
            relativePos = Vector3.TransformNormal(relativePos, Matrix.CreateWorld(Vector3.Zero, normalv, Vector3.Up));

            trackPointList.Clear();

            SvTrackPoint trackPoint;
            for (int n = 0; n < trackPoints.trackPointList.Count; n++)
            {
                trackPoint = trackPoints.trackPointList[n];
                trackPoint.position += relativePos;

                trackPointList.Add(trackPoint);
            }
        }

        /// <summary>
        /// 포인트 정보 추가
        /// </summary>
        /// <param name="pos1"></param>
        public void CreatePointTrack(ref Vector3 pos1)
        {
            SvTrackPoint trackPoint = new SvTrackPoint();
            trackPoint.position = pos1;

            trackPointList.Add(trackPoint);
        }
        public void CreatePointTrack(Vector3 pos1)
        {
            CreatePointTrack(ref pos1);
        }

        public void CreateLineTrack(ref Vector3 pos1, ref Vector3 pos2, int trackPointCount)
        {
            SvTrackPoint trackPoint = new SvTrackPoint();

            for (float n = 0; n <= 1; n += (float)1 / (1 + trackPointCount))
            {
                Vector3.Lerp(ref pos1, ref pos2, n, out trackPoint.position);

                trackPointList.Add(trackPoint);
            }
        }

        public void CreateCatmullRomTrack(ref Vector3 pos1, ref Vector3 pos2, ref Vector3 pos3, ref Vector3 pos4, int trackPointCount)
        {
            SvTrackPoint trackPoint = new SvTrackPoint();

            for (float n = 0; n <= 1; n += (float)1 / (1 + trackPointCount))
            {
                Vector3.CatmullRom(ref pos1, ref pos2, ref pos3, ref pos4, n, out trackPoint.position);

                trackPointList.Add(trackPoint);
            }
        }

        /// <summary>
        /// 시작포인트, 탄젠트, normalup Vector
        /// </summary>
        /// <param name="startPos"></param>
        /// <param name="tangentVector"></param>
        /// <param name="normalUpVector"></param>
        public void GetFirstTrackPointAndMoveVector(ref Vector3 startPos, ref Vector3 tangentVector, ref Vector3 normalUpVector)
        {
            prevTrackPoint = trackPointList[0];
            if (trackPointList.Count > 1)
            {
                currTrackPoint = trackPointList[1];
                trackIndex = 1;
            }
            else
            {
                currTrackPoint = prevTrackPoint;
                prevTrackPoint.position -= Vector3.Forward;
                trackIndex = 0;
            }

            startPos = prevTrackPoint.position;
            tangentVector = prevTrackPoint.tangent;
            normalUpVector = prevTrackPoint.normal;

            moveVector = currTrackPoint.position - startPos;
            totalDist = moveVector.Length();
            moveVector.Normalize();

            currDist = 0;
        }

        /// <summary>
        /// 마지막 포인트에 왔으면 true를 반환, 아니면 false를 반환
        /// </summary>
        /// <param name="currentPos"></param>
        /// <param name="speed"></param>
        /// <param name="tangentVector"></param>
        /// <param name="normalUpVector"></param>
        /// <returns></returns>
        public bool GetNextTrackPoint(ref Vector3 currentPos, float speed, ref Vector3 tangentVector, ref Vector3 normalUpVector)
        {
            if ((currTrackPoint.position - currentPos).LengthSquared() < speed * speed)
            {
                if (trackIndex < trackPointList.Count - 1)
                {
                    trackIndex++;

                    prevTrackPoint = currTrackPoint;
                    currTrackPoint = trackPointList[trackIndex];

                    speed = (prevTrackPoint.position - currentPos).Length();

                    currentPos = prevTrackPoint.position;
                    moveVector = currTrackPoint.position - prevTrackPoint.position;
                    totalDist = moveVector.Length();
                    moveVector.Normalize();
                    currDist = 0;
                    return GetNextTrackPoint(ref currentPos, speed, ref tangentVector, ref normalUpVector);
                }
                else
                {
                    currentPos = trackPointList[trackIndex].position;
                    normalUpVector = trackPointList[trackIndex].normal;
                    return true;
                }
            }

            currDist += speed;
            currentPos = currentPos + moveVector * speed;

            float ratio = currDist / totalDist;
            Vector3.Lerp(ref prevTrackPoint.tangent, ref currTrackPoint.tangent, ratio, out tangentVector);
            Vector3.Lerp(ref prevTrackPoint.normal, ref currTrackPoint.normal, ratio, out normalUpVector);

            return false;
        }

        public static void SendTrackPoints(PacketWriter packetWriter, SvTrackPoints trackPoints)
        {
            if (trackPoints == null)
            {
                packetWriter.Write((Int16)0);
                return;
            }

            packetWriter.Write((Int16)(trackPoints.trackPointList.Count - trackPoints.trackIndex));
            for (int n = trackPoints.trackIndex; n < trackPoints.trackPointList.Count; n++)
            {
                SvTrackPoint trackPoint = trackPoints.trackPointList[n];

                packetWriter.Write(trackPoint.position);
                packetWriter.Write(trackPoint.normal);
                packetWriter.Write(trackPoint.tangent);
            }

            packetWriter.Write(trackPoints.prevTrackPoint.position);
            packetWriter.Write(trackPoints.prevTrackPoint.normal);
            packetWriter.Write(trackPoints.prevTrackPoint.tangent);

            packetWriter.Write(trackPoints.currTrackPoint.position);
            packetWriter.Write(trackPoints.currTrackPoint.normal);
            packetWriter.Write(trackPoints.currTrackPoint.tangent);

            packetWriter.Write(trackPoints.moveVector);
            packetWriter.Write(trackPoints.totalDist);
            packetWriter.Write(trackPoints.currDist);
        }

        public static SvTrackPoints ReceiveTrackPoints(PacketReader packetReader)
        {
            Int16 len = packetReader.ReadInt16();

            if (len > 0)
            {
                SvTrackPoints trackPoints = new SvTrackPoints();

                for (int n = 0; n < len; n++)
                {
                    SvTrackPoint trackPoint;

                    trackPoint.position = packetReader.ReadVector3();
                    trackPoint.normal = packetReader.ReadVector3();
                    trackPoint.tangent = packetReader.ReadVector3();

                    trackPoints.trackPointList.Add(trackPoint);
                }

                trackPoints.prevTrackPoint.position = packetReader.ReadVector3();
                trackPoints.prevTrackPoint.normal = packetReader.ReadVector3();
                trackPoints.prevTrackPoint.tangent = packetReader.ReadVector3();

                trackPoints.currTrackPoint.position = packetReader.ReadVector3();
                trackPoints.currTrackPoint.normal = packetReader.ReadVector3();
                trackPoints.currTrackPoint.tangent = packetReader.ReadVector3();

                trackPoints.moveVector = packetReader.ReadVector3();
                trackPoints.totalDist = packetReader.ReadSingle();
                trackPoints.currDist = packetReader.ReadSingle();

                return trackPoints;
            }
            return null;
        }
    }
}
