using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23.SceneGraph
{
    public abstract class Node
    {
        private UnorderedList<Node> m_children = new UnorderedList<Node>();
        private Node m_parent;

        public virtual void attach(Node child)
        {
            if (m_children == null)
            {
                m_children = new UnorderedList<Node>();
            }

            // A node has one parent, so attaching moves it rather than sharing it between parents.
            if (child.m_parent != null)
            {
                child.detach();
            }

            this.m_children.Add(child);
            child.m_parent = this;
        }

        public virtual void detach()
        {
            // Throws when the node has no parent.
            this.m_parent.m_children.Remove(this);
            this.m_parent = null;
        }

        public virtual void destruct()
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
                m_parent = null;
            }
            // Each child is unlinked before it is destructed, so its own destruct finds it gone
            // from this list and every child is destructed once.
            while (m_children != null
                && m_children.Count > 0)
            {
                Node child = m_children.First.Value;
                m_children.RemoveFirst();
                child.destruct();
            }
        }

        public Node get_parent()
        {
            return this.m_parent;
        }

        public UnorderedList<Node> get_children()
        {
            return this.m_children;
        }

        /// <summary>
        /// This method draws the node and its subordinate nodes.
        /// </summary>
        /// <param name="sprite_batch">The SpriteBatch to draw with.</param>
        public virtual void Draw(SpriteBatch sprite_batch)
        {
            foreach (Node child in m_children)
            {
                child.Draw(sprite_batch);
            }
        }

        /// <summary>
        /// This update routine is called when the Game components are updated.
        /// Direct control from the Game class is not performed.
        /// </summary>
        public virtual void Update(GameTime game_time)
        {
            // A class derived from SceneNode is responsible for updating its own
            // members and subordinate nodes.  This default implementation is provided.
            LinkedListNode<Node> child = m_children.First;
            while (child != null)
            {
                // Takes the next link before updating so a child that detaches or destructs itself
                // during Update does not break the walk.
                Node node = child.Value;
                child = child.Next;
                node.Update(game_time);
            }
        }
    }
}
