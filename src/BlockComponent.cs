using UnityEngine;

namespace EllaLor
{
    /// <summary>
    /// 하나의 지형 타일 블록: 높이, 콜라이더, 위치, 색상 패턴과 회전을 맵 노드에서 설정합니다.
    /// </summary>
    public class BlockComponent : MonoBehaviour
    {
        // Component.
        public BoxCollider boxCollider;
        public BoxCollider boxTrigger;

        // 타일 데이터.
        public MapNode mapNode;
        public MapTerrainType terrainType;

        // 스프라이트.
        public Transform block_top;
        public Transform block_body;

        public Renderer renderer_top;       // 탑뷰 스프라이트 모양을 결정하는 렌더러
        public Renderer renderer_body;      // 프론트뷰 스프라이트 모양을 결정하는 렌더러

        public Color topColorA;             // 탑뷰 색상 (일반 ver)
        public Color topColorB;             // 탑뷰 색상 (억양 ver)
        public Color sideColor;             // 사이드뷰 색상

        // 타일 연출 설정.
        public bool isTopGrid;              // 체스판 블록 (기본 블록보다 강조)
        public bool isTopStripe;            // 스트라이핑 블록 (상동)
        public bool isBigGrid;              // 체스판 블록 (4x4 타일 사이즈)
        public bool isRandomRotation;       // 블록 랜덤 회전
        public bool isEvenRotation;         // 홀수열 타일 회전

        // Block을 초기 배치합니다.
        public void InitBlock(RoomModel roomData, MapNode mapNode, MapTerrainType terrainType)
        {
            this.mapNode = mapNode;
            this.terrainType = terrainType;

            // 단일 블록의 높이를 결정합니다.
            float terrainHeight = roomData.metaNode[mapNode.x, mapNode.y].terrainHeight;
            // 지형 높이 3 단위가 월드 1 단위입니다. 예: terrainHeight 6이면 블록 높이 2.
            float blockHeight = terrainHeight / 3;

            // 블록 body의 크기를 조정합니다.
            block_body.localScale = new Vector3(1, blockHeight, 1);

            // 블록 boxCollider의 높이를 조정합니다.
            boxCollider.size = new Vector3(1, blockHeight, 1);
            // 중심을 높이의 절반만큼 내려서 콜라이더가 블록 윗면에서 아래로 뻗게 합니다.
            boxCollider.center = new Vector3(0, -blockHeight / 2, 0);

            boxTrigger.size = new Vector3(1f, blockHeight, 1f);
            boxTrigger.center = new Vector3(0, -blockHeight / 2, 0);

            // 블록의 위치를 조정합니다.
            transform.localPosition = new Vector3(mapNode.x + 0.5f, blockHeight - 3, roomData.h - mapNode.y - 0.5f);

            // 외형을 조정합니다.
            AdjustBlockColor(blockHeight);

            // 랜덤 로테이션 세팅을 체크합니다.
            if(isRandomRotation)
                AdjustBlockRotation();

            // 홀수열 타일 회전 세팅을 체크합니다.
            if(isEvenRotation)
                if(mapNode.y % 2 == 0)
                    transform.rotation = Quaternion.Euler(0, 180, 0);
        }

        public void AdjustBlockRotation()
        {
            // Random.Range 정수판은 최댓값 미포함이라 0, 90, 180, 270도 중 하나.
            transform.rotation = Quaternion.Euler(0, Random.Range(0, 4) * 90, 0);
        }

        public void AdjustBlockColor(float blockHeight)
        {
            Material materialBody = renderer_body.material;
            // 바디 텍스처를 높이만큼 반복시켜 키 큰 블록에서도 늘어나지 않게 합니다.
            materialBody.mainTextureScale = new Vector2(1, blockHeight);

            // 패턴 우선순위는 grid, stripe, bigGrid 순이며 아무것도 없으면 topColorA.
            if(isTopGrid)
            {
                // x와 y의 홀짝이 같으면 A, 다르면 B인 체스판. x, y가 음수면 %가 음수를 주어 B가 됩니다.
                if((((mapNode.x % 2) == 1) && ((mapNode.y % 2) == 1)) || (((mapNode.x % 2) == 0) && ((mapNode.y % 2) == 0)))
                {
                    renderer_top.material.color = topColorA;
                }
                else
                {
                    renderer_top.material.color = topColorB;
                }
            }
            else if(isTopStripe)
            {
                if(mapNode.x % 2 == 1)
                {
                    renderer_top.material.color = topColorA;
                }
                else
                {
                    renderer_top.material.color = topColorB;
                }
            }
            else if(isBigGrid)
            {
                // 2x2 칸 단위 체스판: 예 (0,1)과 (2,3)은 A, (2,0)은 B.
                if((((mapNode.x % 4) == 0 || (mapNode.x % 4) == 1) && ((mapNode.y % 4) == 0 || (mapNode.y % 4) == 1)) ||
                (((mapNode.x % 4) == 2 || (mapNode.x % 4) == 3) && ((mapNode.y % 4) == 2 || (mapNode.y % 4) == 3)))
                {
                    renderer_top.material.color = topColorA;
                }
                else
                {
                    renderer_top.material.color = topColorB;
                }
            }
            else
            {
                renderer_top.material.color = topColorA;
            }

            renderer_body.material.color = sideColor;
        }
    }
}
