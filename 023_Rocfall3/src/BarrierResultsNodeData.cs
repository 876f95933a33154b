/*
 * Bundles what a barrier results node needs to be rebuilt from a saved file: the barrier node's
 * id, the result options, the barrier polyline points and the computed results model.
 * ToSerialObject writes the id, the options, the point count, each point and then the model;
 * FromSerialObject reads them back in exactly that order. The reading constructor runs
 * FromSerialObject directly, so the stream must be positioned at this record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO.Compression;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using static Rocfall3.Results;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using devDept.Serialization;
using devDept.Geometry;

using LORRAVIA;

/*!
 * \file BarrierResultsNodeData.cs
 * \addtogroup Rocfall
 * @{
 * \mainpage
 * \brief This class combines the data from BarrierResultsNode and its result checking
 */


namespace Rocfall3
{
    public class BarrierResultsNodeData
    {
        public string barrierNodeID;
        public BarrierResultsOptions Options;
        public List<Point3D> polyline_points;
       public BarrierResultsModel resultsModel;


        /// <summary>
        /// Stores the given references as they are; no list or model is copied.
        /// </summary>
        public BarrierResultsNodeData(string barrierNodeID, BarrierResultsOptions Options, List<Point3D> polyline_points, BarrierResultsModel resultsModel)
        {
            this.barrierNodeID = barrierNodeID;
            this.Options = Options;
            this.polyline_points = polyline_points;
            this.resultsModel = resultsModel;
        }

        public BarrierResultsNodeData(Rocfall3Project project, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            FromSerialObject(project, shObject, shDoc);
        }

        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(barrierNodeID);
            Options.ToSerialObject(shObject, shDoc);
            // A null polyline is written as a count of zero, so it reads back as an empty list
            // rather than null.
            if (polyline_points == null)
            {
                shObject.Write(0);
            }
            else
            {
                shObject.Write(polyline_points.Count);
            }
            // Substituting an empty list keeps the loop from failing on a null polyline while
            // still matching the zero count written above.
            foreach (Point3D point in polyline_points ?? new List<Point3D>())
            {
                shDoc.pointToBinary(point);
            }
            resultsModel.ToSerialObject(shObject, shDoc);
            return shObject;
        }
        public void FromSerialObject(Rocfall3Project project, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            barrierNodeID = shObject.ReadString();
            // Options are built fresh and then filled from the stream, so they follow the barrier
            // id in the stored order.
            Options = new BarrierResultsOptions();
            Options.FromSerialObject(shObject, shDoc);
            int polyLength = shObject.ReadInt32();
            polyline_points = new List<Point3D>();
            for (int i = 0; i < polyLength; i++)
            {
                polyline_points.Add(shDoc.pointFromBinary());
            }
            // The results model is read last and takes the project so it can be rebuilt against
            // it.
            resultsModel = new BarrierResultsModel(project, shObject, shDoc);
        }

    }
}
