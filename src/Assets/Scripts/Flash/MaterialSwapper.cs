/*
 * Switches every renderer in each group between that group's two materials, with one index shared
 * by all groups. Swap flips the index between 0 and 1, and Set ignores anything outside 0 and 1.
 * Both then assign sharedMaterial on every listed renderer. The index starts at 0, but no material
 * is applied until Swap or Set is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialSwapper : MonoBehaviour
{
    [System.Serializable]
    public class Group
    {
        public string name = "group";
        public Material _material0;
        public Material _material1;
        public List<Renderer> _renderers;
    }

    public List<Group> _groups;

    private int _currentIndex;

    public int _pIndex
    {
        get { return _currentIndex; }
    }

    public void Swap()
    {
        _currentIndex = 1 - _currentIndex;
        SetMaterials();
    }

    public void Set(int index)
    {
        if (index < 0 || index > 1)
        {   
            return;
        }
        _currentIndex = index;
        SetMaterials();
    }
    private void SetMaterials()
    {
        foreach (Group group in _groups)
        {
            Material material = _currentIndex == 0 ? group._material0 : group._material1;
            foreach (Renderer renderer in group._renderers)
            {
                renderer.sharedMaterial = material;
            }
        }
    }
}
