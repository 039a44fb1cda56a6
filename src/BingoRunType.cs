/*
 * Two plain data holders with no behavior: one bundles a BingoType with a value and a priority;
 * the other, marked serializable, keeps five int arrays that its constructor replaces by
 * reference.
 */
using System;

public class BingoRunType
{
	public BingoType type;
	public int val;
	public int priority;

	public BingoRunType (BingoType type, int val, int priority)
	{
		this.type = type;
		this.val = val;
		this.priority = priority;
	}

}
[System.Serializable]
public class AICardData
{
	public int[] range1=new int[5];//15
	public int[] range2=new int[5];//15
	public int[] range3=new int[5];//15
	public int[] range4=new int[5];//15
	public int[] range5=new int[5];//15

	public AICardData(int[] range1 ,int[] range2,int[] range3,int[] range4,int[] range5)
	{
		this.range1= range1;
		this.range2= range2;
		this.range3= range3;
		this.range4= range4;
		this.range5= range5;

	}
}
