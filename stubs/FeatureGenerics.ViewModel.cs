// Stand-in for the configurator's FeatureGenerics.ViewModel framework: parameters and the feature view model base.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// A named value of a view model, as its Parameters dictionary holds it.
    /// </summary>
    public abstract class Parameter
    {
        protected Parameter(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        /// <summary>Name of the parameter.</summary>
        public string Name { get; }

        /// <summary>Name shown to the user.</summary>
        public string DisplayName { get; }

        /// <summary>Raised when the value changes.</summary>
        public event EventHandler ValueChanged;

        /// <summary>Whether the value is within its bounds.</summary>
        public virtual bool IsValid => true;

        /// <summary>Returns a deep copy that shares nothing with this parameter.</summary>
        public abstract Parameter Clone();

        protected void InvokeValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A parameter holding one value; an int value is valid within Min..Max.
    /// </summary>
    public class Parameter<T> : Parameter
    {
        private T _value;

        public Parameter(string name, string displayName) : base(name, displayName)
        {
        }

        /// <summary>The value; a change raises ValueChanged.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                InvokeValueChanged();
            }
        }

        /// <summary>Lowest valid value of an int parameter.</summary>
        public int Min { get; set; }

        /// <summary>Highest valid value of an int parameter.</summary>
        public int Max { get; set; }

        public override bool IsValid => !(Value is int value) || (value >= Min && value <= Max);

        public override Parameter Clone()
        {
            return new Parameter<T>(Name, DisplayName) { _value = _value, Min = Min, Max = Max };
        }
    }

    /// <summary>
    /// A parameter holding a list of parameters.
    /// </summary>
    public class ContainerParameter<T> : Parameter where T : Parameter
    {
        public ContainerParameter(string name, string displayName) : base(name, displayName)
        {
        }

        /// <summary>The contained parameters.</summary>
        public List<T> Parameters { get; private set; } = new List<T>();

        public override Parameter Clone()
        {
            return new ContainerParameter<T>(Name, DisplayName) { Parameters = Parameters.Select(p => (T)p.Clone()).ToList() };
        }
    }

    /// <summary>
    /// Base of a feature's view model: its parameters, validity and change notice.
    /// </summary>
    public abstract class FeatureViewModel : ICloneable
    {
        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
            FeatureIdExtension = featureIdExtension;
        }

        public string FeatureId { get; }

        public string ReadableName { get; }

        public int FeatureVersion { get; }

        public int? FeatureIdExtension { get; }

        /// <summary>Whether the feature can be enabled and disabled.</summary>
        public bool HasEnabled { get; set; }

        /// <summary>The parameters by name.</summary>
        public Dictionary<string, Parameter> Parameters { get; protected set; }

        /// <summary>Whether every parameter was valid at the last validation.</summary>
        public bool IsValid { get; private set; }

        /// <summary>Raised when the model changed; the argument tells whether the view is to be refreshed.</summary>
        public event EventHandler<bool> ViewModelChanged;

        /// <summary>Creates the parameters of the feature.</summary>
        public abstract void InitializeParameterDictionary();

        public abstract object Clone();

        /// <summary>Compares this model with one read from a device.</summary>
        public abstract bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration);

        /// <summary>Takes a deep copy of every parameter of the given model, then validates.</summary>
        public virtual void Copy(FeatureViewModel model)
        {
            Parameters = model.Parameters.ToDictionary(p => p.Key, p => p.Value.Clone());
            Validate();
        }

        /// <summary>Validates every parameter and returns the result.</summary>
        public bool Validate()
        {
            IsValid = Parameters.Values.All(p => p.IsValid);
            return IsValid;
        }

        public void InvokeViewModelChanged(bool refreshView)
        {
            ViewModelChanged?.Invoke(this, refreshView);
        }

        protected void SubscribeEvents()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.ValueChanged += OnParameterValueChanged;
            }
        }

        protected void UnsubscribeEvents()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.ValueChanged -= OnParameterValueChanged;
            }
        }

        private void OnParameterValueChanged(object sender, EventArgs e)
        {
            Validate();
            InvokeViewModelChanged(false);
        }
    }
}
