/*
 * Keeps a line strip that acts as a collision shape, held as an editable point list or as a built
 * ColSimpleShape2D. EnterEditor, AddPoint and RemovePoint copy the points into editorPoints and
 * drop the shape. The next ColObj read, from Collision or ExitEditor, rebuilds the shape and
 * clears the list. Count, GetPoint and Draw read the list first, so they leave editing in place.
 */
namespace Echoes;

using System.Collections.Generic;
using Ixrero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ColLineList
{
	ColSimpleShape2D.ShapeType collisionType;
	ColSimpleShape2D? collision = null;
	PrimitiveBatch? renderLine = null;
	List<Vector2>? editorPoints = null;

	// This should always be used for data access
	// It will initalise the collision data from the editor points
	ColSimpleShape2D? ColObj
	{
		get
		{
			// The shape is built lazily with the current collisionType. Clearing editorPoints here
			// ends editing, so later edits copy the points back from LineStrip.
			if (collision == null && editorPoints != null)
			{
				collision = new ColSimpleShape2D(collisionType, editorPoints);
				editorPoints = null; // remove temporary storage
			}
			return collision;
		}
	}

	public ColSimpleShape2D.ShapeType ColType
	{
		get
		{
			return collisionType;
		}

		set
		{
			collisionType = value;
			// An already built shape is kept in step here; an unbuilt one picks up collisionType
			// when ColObj creates it.
			if (collision != null)
			{
				collision!.Type = collisionType;
			}
		}
	}

	Color DrawColour
    {
		get
		{
        	// Colour follows collisionType, not the built shape's Type, so EnterEditor's Boundary
        	// setting does not change it.
        	switch (ColType)
			{
				case ColSimpleShape2D.ShapeType.Solid: return Color.Blue;
				case ColSimpleShape2D.ShapeType.Boundary: return Color.Green;
				default: return Color.Red;
			}
		}
	}

	public ColLineList()
	{
		renderLine = new(Game.Instance.GraphicsDevice);
	}

	// Do the collision if needed
	public bool Collision(CollidableObject with)
	{
		bool collided = false;
		Col withCol = with.CollisionObj;
		Vector3	projDir;

		// Reading ColObj here turns any pending edit points into the shape before the test.
		if ((ColObj != null) && (ColObj!.Collision(withCol, out projDir)))
		{
			// The projection's X and Y are negated and its Z is dropped before it is handed to the
			// other object.
			with.OnCollide(new Vector2(-projDir.X,-projDir.Y));
			collided = true;
		}

		return collided;
	}


	// These functions are just for the editor

	// Get number of points
	public int Count
	{
		get
		{
			if (editorPoints != null)
			{
				return editorPoints.Count;
			}
			else if (ColObj != null)
			{
				return ColObj.LineStrip.Length;
			}
			
			return 0;
		}
	}

	// Get a point
	public Vector2 GetPoint(int index)
	{
		// -1 selects the last point; on an empty strip it becomes -1 again and falls through to
		// the NaN result.
		if (index == -1)
		{
			index = Count-1;
		}
		
		if (index < Count && index >= 0)
		{
			if (editorPoints != null)
			{
				return editorPoints[index];
			}
			else if (ColObj != null)
			{
				return ColObj.LineStrip[index];
			}
		}
		
		return new Vector2(float.NaN);
	}

	// Get point index near a given position
	public int GetNearestPointIdx(Vector2 near)
	{
		int	nearIdx = -1;
		float nearLenSq = float.MaxValue;

		for (int i=0; i<Count; i++)
		{
			Vector2		pointDir = near-GetPoint(i);
			float	pointLenSq = pointDir.LengthSquared();

			// The strict comparison keeps the first of equally near points; an empty strip leaves
			// -1.
			if (nearLenSq > pointLenSq)
			{
				nearIdx = i;
				nearLenSq = pointLenSq;
			}
		}

		return nearIdx;
	}

	// Get point near a given position
	public Vector2 GetNearestPoint(Vector2 near)
	{
		int nearIdx = GetNearestPointIdx(near);
		if (nearIdx >= 0)
		{
			return GetPoint(nearIdx);
		}

		return near;	// If we got no point just return what was sent
	}

	// Enter editor mode
	public void EnterEditor()
	{
		if (IsEditing() == false)
		{
			if (ColObj != null)
			{
				// Marks the current shape Boundary before its points are copied; that shape is
				// then dropped.
				ColObj.Type = ColSimpleShape2D.ShapeType.Boundary;
				editorPoints = new List<Vector2>(ColObj.LineStrip);
			}
			else
			{
				editorPoints = new List<Vector2>();
			}
		}
		collision = null;
	}

	// Exit editor mode
	public void ExitEditor()
	{
		// Reading ColObj builds the shape from the edited points, then sets its Type back to
		// ColType.
		ColObj!.Type = ColType;
	}

    private bool IsEditing()
	{
		return editorPoints!=null;
	}

	// Add a point 
	public void AddPoint(int addBefore, Vector2 point)
	{
		EnterEditor();

		// Neighbouring duplicates are skipped: with [A,B,C], adding B before index 1 or 2, or
		// appending C, does nothing. -1 or any index past the end appends.
		if (addBefore == -1 || addBefore >= editorPoints!.Count)
		{
			// Just add It at the end
			if (editorPoints.Count == 0 || editorPoints[editorPoints.Count-1] != point)
			{
				editorPoints.Add(point);
			}
		}
		else if (addBefore == 0)
		{
			// Add at the start
			if (editorPoints[0] != point)
			{
				editorPoints.Insert(0, point);
			}
		}
		else
		{
			// Just add It before the specified position
			if (editorPoints[addBefore] != point && editorPoints[addBefore-1] != point)
			{
				editorPoints.Insert(addBefore, point);
			}
		}
		collision = null;
	}

	// Remove a point 
	public void RemovePoint(int pointIdx)
	{
		EnterEditor();

		if (pointIdx >= 0 && pointIdx < Count)
		{
			editorPoints!.RemoveAt(pointIdx);
			collision = null;
		}
	}

	public void Draw(int insertExtraBefore, Vector2 pos)
	{

		IList<Vector2>? linePoints = editorPoints;

		if (linePoints == null && collision != null)
		{
			linePoints = collision.LineStrip;
		}
		if (linePoints == null)
		{
			return;
		}
        
		if (linePoints.Count > 0)
        {
        	renderLine!.Begin(PrimitiveType.LineStrip);
            
			for (int i=0; i<linePoints.Count; i++)
			{
				// The black preview vertex at pos goes before point insertExtraBefore; -1 puts it
				// after the last point, and any other index past the end adds none.
				if (i == insertExtraBefore)
				{
					renderLine.AddVertex(pos, Color.Black);
				}
				
				renderLine.AddVertex(linePoints[i], DrawColour);
				
			}

			if (insertExtraBefore == -1)
			{
				renderLine.AddVertex(pos, Color.Black);
			}

			renderLine.End();
		}
	}

	public void Draw()
	{
		IList<Vector2>? linePoints = editorPoints;

		if (linePoints == null && collision != null)
		{
			linePoints = collision.LineStrip;
		}
		if (linePoints == null)
		{
			return;
		}

		// A lone point is not drawn here, though the preview overload draws from one point.
		if (linePoints.Count > 1)
		{
			renderLine!.Begin(PrimitiveType.LineStrip);

			for (int i=0; i<linePoints.Count; i++)
			{
				renderLine.AddVertex(linePoints[i], DrawColour);
			}

			renderLine.End();
		}
	}
}
