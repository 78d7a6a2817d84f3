/*
 * Kinds of action on an entity: run, edit, new, delete, print.
 */
namespace SOLVOVIO.Model
{
    public enum EntityAction
	{
		Run,
		Edit,
		New,
		Delete,
		Print
	}
}
