/*
 * Holds one path search result: the start tile, the target matched by the goal tile reached, and
 * the path, which DebugPrint joins with dashes into a single log entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
public class AstarResult
{
	public List<GridPosition> path;
	public GridPosition start;
	public GridPosition chosenTarget;

	public void DebugPrint(){		
		var text = new StringBuilder();
		text.AppendLine("start: " + start);
		text.AppendLine("chosenTarget: " + chosenTarget);
		text.Append("path: " + string.Join("-", path.Select(x => x.ToString()).ToArray()));

		Debug.Log(text.ToString());
        
	}
}
}
