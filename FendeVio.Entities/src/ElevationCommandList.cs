/*
 * A list of elevation commands with helpers to filter by command name, find the highest index used
 * for a name, and fetch one command by id or by name and index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationCommandList))]
    public class ElevationCommandList : List<ElevationCommand>, IElevationCommandList
    {
        public ElevationCommandList() { }
        public ElevationCommandList(IEnumerable<ElevationCommand> commands) : base(commands) { }

        public int GetLastCommandIndex(string commandType)
        {
            var commands = this.Where(c => c.CommandName == commandType);
            // Gives 0 when no command has that name: indexes 1, 2 and 5 give 5, none gives 0.
            return commands.Any() ? commands.Max(c => c.Index) : 0;
        }

        public ElevationCommandList FindCommandsByType(string commandType)
        {
            // Builds a new list, so removing from it leaves this one unchanged, though the command
            // objects are shared.
            return new ElevationCommandList(this.Where(c => c.CommandName == commandType));
        }

        public ElevationCommand Find(int id)
        {
            // Returns the first match, or null when no command has that id.
            return this.FirstOrDefault(ec => ec.Id == id);
        }

        public ElevationCommand Find(string commandName, int commandIndex)
        {
            return this.FirstOrDefault(ec => ec.CommandName == commandName && ec.Index == commandIndex);
        }

        IEnumerator IElevationCommandList.GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
