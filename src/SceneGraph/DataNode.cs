/*
 * A scene-graph node holding one value of type T that only subclasses can set; its attach overload
 * takes nodes of the same data type.
 */
namespace Windows_Game_2010_01_23.SceneGraph
{
    public abstract class DataNode<T> : Node
    {
        private T m_data;

        protected void set_data(T data)
        {
            this.m_data = data;
        }

        public void attach(DataNode<T> child)
        {
            base.attach(child);
        }

        public void detach()
        {
            base.detach();
        }

        public T get_data()
        {
            return this.m_data;
        }
    }
}
