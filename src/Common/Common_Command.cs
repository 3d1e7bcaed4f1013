using System.Collections.Generic;

namespace Common {
  /**
   * Command stored in CommandManager for handle with CommandHandler.
   * Command can be added in CommandManager.Post and execute after CommandManager.
   */
  public class Command {
    protected object mSender;
    protected object mData;
    protected CommandHandler mHandler;
    protected float mTime;

    /**
     * Default ctor for set sender, handler and data none.
     * After adding this Command in CommandManager it witl invalide.
     */
    public Command() {
      mSender = null;
      mHandler = null;
      mData = null;
      mTime = 0.0f;
    }
    /**
     * ctor for set sender, handler, data and delay time (sec).
     * @param theHandler CommandHandler be call in CommandManger.Update
     * @param theSender object what object sent command
     * @param theData object sent information
     * @param theTime in sec, delay before run command.
     */
    public Command(CommandHandler theHandler, object theSender, object theData, float theTime) {
      mSender = theSender;
      mHandler = theHandler;
      mData = theData;
      mTime = theTime;
    }
    /**
     * ctor for set sender, handler, data non delay time 0.0001f sec.
     * @param theHandler CommandHandler be call in CommandManger.Update.
     * @param theSender object what object sent command.
     * @param theData object sent information.
     * @see Command(CommandHandler, object, object, float)
     */
    public Command(CommandHandler theHandler, object theSender, object theData) {
      mSender = theSender;
      mHandler = theHandler;
      mData = theData;
      // A small positive delay instead of zero. It still runs on the first Update with any dt at
      // least this large.
      mTime = 0.0001f;
    }

    /**
     * Set/get sender.
     */
    public object Sender
    {
      set { mSender = value; }
      get { return mSender; }
    }
    /**
     * Set/get data.
     */
    public object Data
    {
      set { mData = value; }
      get { return mData; }
    }
    /**
     * Set/get handler.
     */
    public CommandHandler Listener
    {
      set { mHandler = value; }
      get { return mHandler; }
    }
    /**
     * Set/get remain time before executing.
     */
    public float Time
    {
      set { mTime = value; }
      get { return mTime; }
    }
  }
//---------------------------------------------------------------------------
  /**
   * Contrain Commands what added with delay.
   */
  public class CommandManager {
    private LinkedList<Command> mCommands = new LinkedList<Command>();

    /// <summary>
    /// Protected so the shared Singleton is the normal instance.
    /// </summary>
    protected CommandManager() {  }  

    public static readonly CommandManager Singleton = new CommandManager();

    /**
     * Update commands: decrement delay time and execute zero time delayed command.
     * @param theDtime in sec what pass after last update.
     */
    public void Update(float theDtime) {
      // Captures the queued nodes before running handlers. Commands posted by a handler during this
      // pass are not in the capture and first run on the next Update.
      var pending = new List<LinkedListNode<Command>>();
      for (var n = mCommands.First; n != null; n = n.Next) pending.Add(n);
      foreach (LinkedListNode<Command> cur in pending) {
        // Skips a command that a handler removed earlier in this pass.
        if (cur.List != mCommands)  continue;
        Command c = cur.Value;
        c.Time -= theDtime;
        // A command runs once Time reaches zero or below. A zero delay therefore still waits for
        // the next Update instead of running at Post. For example, a 0.5 s command with dt 0.2
        // runs on the third Update, at -0.1.
        if (c.Time > 0) {
        } else {
          // The handler runs before removal, so a handler that throws leaves its command queued
          // and stops the rest of this pass.
          c.Listener(c.Sender, c.Data);
          mCommands.Remove(c);
        }
      }
    }

    /**
     * Remove command by queue node.
     */
    public void RemoveCommand(LinkedListNode<Command> theNode) {
      // The node must belong to this list, or LinkedList throws.
      mCommands.Remove(theNode);
    }

    /**
     * Add command in queue. Then execute it int this.Updata.
     */
    public LinkedListNode<Command> Post(Command theCommand) {
      // The returned node is the handle for RemoveCommand to cancel the command before it runs.
      return mCommands.AddLast(theCommand);
    }
    /**
     * Create new Command and add it in queue.
     */
    public LinkedListNode<Command> Post(CommandHandler theHandler, object theSender,
                                            object theData, float theTime) {
      return mCommands.AddLast(new Command(theHandler, theSender, theData, theTime));
    }
    /**
     * Create new Command and add it in queue.
     */
    public LinkedListNode<Command> Post(CommandHandler theHandler, object theSender,
                                            object theData) {
      // Default delay is 0.001 s, which differs from Command's own 0.0001 s default. Either one
      // runs on the first Update whose dt reaches it.
      return mCommands.AddLast(new Command(theHandler, theSender, theData, 0.001f));
    }
    /**
     * Create new Command and add it in queue.
     */
    public LinkedListNode<Command> Post(CommandHandler theHandler, object theSender) {
      return mCommands.AddLast(new Command(theHandler, theSender, null, 0.001f));
    }
  }
}
