/*
 * On Start, replaces every point in one chart category with the inspector-set values array, using
 * each vector's x and y, with all changes made between StartBatch and EndBatch.
 */
using ChartAndGraph;
using UnityEngine;
public class FillValues : MonoBehaviour
{
	public GraphChart Graph;
	public GraphAnimation Animation;
	public string category;
	public Vector2[] values;
	// Use this for initialization
	void Start()
	{
		Graph.DataSource.StartBatch ();
		Graph.DataSource.ClearCategory (category);
		for( int i = 0; i < values.Length; i++)
		{
			Graph.DataSource.AddPointToCategory (category, values [i].x, values [i].y, -1d);
		}
		Graph.DataSource.EndBatch ();
	}
	void Update()
	{
	}
}
