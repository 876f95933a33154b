/*
 * Holds simulation settings as public fields, with defaults set in the constructor. It has no
 * behaviour of its own, so callers read and overwrite the fields directly before passing the
 * object on.
 */
using std;

using RF3PathTracing;

namespace RF3Engine
{
    public class EngineConditionWrapper
    {
        public bool b_metric;
        public double g_x;
        public double g_y;
        public double g_z;
        public int max_steps_per_rock;
        public double max_timestep;
        public double stopped_vel_cutoff;
        public double normal_vel_cutoff;
        public double switch_velocity;
        public double interpolation_timestep;

        public bool b_use_scale_rn_vel;
        public double vel_scale_factor;

        public bool b_use_scale_rn_mass;
        public double mass_scale_factor;
        public bool b_use_angular_vel;

        public bool b_limit_pt_by_friction;
        public double angular_drag_coeff;
        public double contact_drag_coeff;

        public bool b_initial_rock_projection;

        public bool sliding_spheres;
        public int dissipation_mode;
        public bool couple_impulses;

        public eSimulationModeWrapper simulationMode;

        public int seed_mode;
        public int sample_method;

        public bool b_use_specific_seed;
        public int specific_seed;
       
        public EngineConditionWrapper() {
            b_metric = true;
            g_x = 0;
            g_y = 0;
            // Gravity defaults to (0, 0, -9.80665), which is standard gravity in m/s² pointing
            // down the z axis. This matches b_metric being true.
            g_z = -9.80665;

            max_steps_per_rock = 20000;
            max_timestep = 0.01;

            stopped_vel_cutoff = 0.1;
            normal_vel_cutoff = 0.1;
            switch_velocity = -1e-09;
            interpolation_timestep = 0.16;

            b_use_scale_rn_vel = true;
            vel_scale_factor = 0;

            b_use_scale_rn_mass = false;
            mass_scale_factor = 1000;
            b_use_angular_vel = true;

            b_limit_pt_by_friction = false;
            angular_drag_coeff = 0.1;
            contact_drag_coeff = 0.0;
            
            b_initial_rock_projection = true;

            sliding_spheres = true;
            dissipation_mode = 0;
            couple_impulses = false;

            simulationMode = eSimulationModeWrapper.LumpedMass;

            seed_mode = 0;
            sample_method = 0;

            b_use_specific_seed = false;
            specific_seed = 345754;
        }
    }
}
