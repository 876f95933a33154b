/*
 * Groups five distributions, a damping flag and a material ID; new instances default to no damping
 * and ID zero.
 */
namespace RF3Engine {
  public class RF3SlopeMaterialWrapper {
    public StatsDistribution m_Rt, m_Rn, m_phi, m_mu_d, m_mu_r;
    public bool m_is_fully_damping;
    public int idMaterial;
    public RF3SlopeMaterialWrapper() {
      m_is_fully_damping = false;
      idMaterial = 0;
    }
  }
}
