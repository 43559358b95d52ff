/*
 * Clusters the rows of a data set with k-means. SetData and SetClusterNumber must run before
 * ClusterKMeans, because seeding copies the first k rows as centers and so replaces any centers
 * given through SetInitialSolution. Each pass then reassigns rows through _Associate and rebuilds
 * the centers from their members. The loop stops once the share of rows that changed cluster is at
 * most 1%. _association is shared state: it carries the assignments from one pass to the next.
 */
using System;
using System.Collections.Generic;

public partial class Cluster
{
    private double[][] _data;
    private int    _clusters;
    private double[][] _centers;
    private int[]  _association;

    public Cluster()
    {

    }
    public void SetData(double[][] data)
    {
        _data = data;
        // A new int array is all zeros, so every row starts in cluster 0 and the first pass counts
        // changes against that.
        _association = new int[data.Length];
    }
    public void SetClusterNumber(int clusters)
    {
        _clusters = clusters;
        _centers = new double[clusters][];
    }
    public void SetInitialSolution(double[][] centers)
    {
        _centers = centers;
    }
    public void ClusterKMeans()
    {
        _CreateInitialSolution();
        double chanceOfNotChanging = 1;

        do
        {
            // The value is the share of rows that changed: 3 of 200 gives 0.015 and the loop
            // continues, while 2 of 200 gives exactly 0.01, which fails the strict test and stops
            // it.
            chanceOfNotChanging = _AssociateAll();
            _CalculateCenters();
        }
        while(chanceOfNotChanging > 0.01);
    }
    public double[][] GetCenters()
    {
        return _centers;
    }



    
    private double _AssociateAll()
    {
        int len = _data.Length;
        int associationHasChangedCount = 0;

        for (int v = 0; v < len; v++)
        {
            int oldAssociation = _association[v];
            int newAssociation = _Associate( _data[v] );

            if (newAssociation != oldAssociation)
            {
                associationHasChangedCount++;
                _association[v] = newAssociation;
            }
        }

        // With no rows this is 0.0/0.0, which is NaN; NaN > 0.01 is false, so the k-means loop
        // ends after one pass.
        return  (double)associationHasChangedCount / (double)len ;
    }

    private void _CreateInitialSolution()
    {
        _centers = new double[_clusters][];

        // This needs at least _clusters data rows, or the index goes out of range. Cloning keeps
        // later center updates from writing into the data rows.
        for (int i = 0; i < _clusters; i++)
            _centers[i] = (double[])_data[i].Clone();
    }
    private void _CalculateCenters()
    {
        List<double[]>[] memberLists = new List<double[]>[_clusters];
        for (int i = 0; i < _clusters; i++)
        {
            memberLists[i] = new List<double[]>();
        }

        // Each association value is used as an index here, so it must lie in 0.._clusters-1.
        for (int i = 0; i < _data.Length; i++)
            memberLists[_association[i]].Add(_data[i]);

        for (int i = 0; i < _clusters; i++)
            _centers[i] = _CalculateCenter(memberLists[i]);
    }

    private static void _ThrowError(IppStatus status)
    {
        // Any status other than no-error becomes an exception that carries the numeric status
        // code.
        if (status != IppStatus.ippStsNoErr)
        {
            throw new Exception("Ipp error: " + (int)status);
        }
    }
}
